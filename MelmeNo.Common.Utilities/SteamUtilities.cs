/*
 * Fetches player summaries from the Steam Web API as XML and turns each player element into a
 * SteamPlayerInformation value, downloading the full avatar image for each player. The single-id
 * overload wraps the array overload, and GetBitmapFromUrl is called once for each player that has
 * an avatar element.
 */
using System;
using System.IO;
using System.Drawing;
using System.Net;
using System.Linq;
using System.Xml.Linq;

namespace MelmeNo.Common.Utilities
{
    public static class SteamUtilities
    {
        private const string SteamApiKey = "YOUR_STEAM_API_KEY";
        private const string SteamApiPlayerSummaryUrl = "http://api.steampowered.com/ISteamUser/GetPlayerSummaries/v0002/?key=";

        private static Bitmap GetBitmapFromUrl(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);

            request.Method = "GET";

            var response = (HttpWebResponse)request.GetResponse();
            var responseStream = response.GetResponseStream();

            if (responseStream != null)
            {
                // A bitmap keeps reading its stream, so it gets a copy that outlives the response.
                var memoryStream = new MemoryStream();
                responseStream.CopyTo(memoryStream);
                var bitmap = new Bitmap(memoryStream);
                response.Close();

                return bitmap;
            }

            return null;
        }

        public static SteamPlayerInformation GetSteamPlayerInformation(long steamId)
        {
            // Takes the first element of the array, in the order the player elements appear in the
            // response; with none, or a null array, the default value with no name.
            return GetSteamPlayerInformation(new[] { steamId })?.FirstOrDefault() ?? default(SteamPlayerInformation);
        }

        public static SteamPlayerInformation[] GetSteamPlayerInformation(long[] steamIds)
        {
            // The ids are joined with commas, so {1, 2} becomes steamids=1,2, and XDocument.Load
            // reads the XML straight from this URL.
            var steamApiPlayerSummaryXmlFile = $"{SteamApiPlayerSummaryUrl}{SteamApiKey}&format=XML&steamids={string.Join(",", steamIds)}";
            var doc = XDocument.Load(steamApiPlayerSummaryXmlFile);

            try
            {
                // ToArray runs the query inside the try, so an id too large for Int64 is caught
                // below. A missing element falls back to 0, "Alias", an empty string or a null
                // avatar.
                return (from player in doc.Descendants("player")
                    let steamId = player.Element("steamid")
                    let personaName = player.Element("personaname")
                    let profileUrl = player.Element("profileurl")
                    let avatarUrl = player.Element("avatarfull")
                    let longSteamId = steamId == null ? 0 : Convert.ToInt64(steamId.Value)
                    let name = personaName == null ? "Alias" : personaName.Value
                    let url = profileUrl == null ? string.Empty : profileUrl.Value
                    let avatar = avatarUrl == null ? null : GetBitmapFromUrl(avatarUrl.Value)
                    select new SteamPlayerInformation
                    {
                        Steam64Id = longSteamId,
                        PersonaName = name,
                        ProfileUrl = url,
                        Avatar = avatar
                    }).ToArray();
            }
            catch (OverflowException)
            {
            }

            // Reached only when that conversion overflowed.
            return null;
        }

        public struct SteamPlayerInformation
        {
            public long Steam64Id;
            public string PersonaName;
            public string ProfileUrl;
            public Bitmap Avatar;
        }
    }
}
