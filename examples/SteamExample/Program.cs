/*
 * Example: looks up the Steam ids given on the command line with SteamUtilities and prints each
 * player's name, profile URL and avatar size. The Web API is reached through http_proxy (the
 * stand-in in stubs/SteamWebApi here).
 */
using System;
using System.Linq;
using MelmeNo.Common.Utilities;

namespace SteamExample
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            foreach (var player in SteamUtilities.GetSteamPlayerInformation(args.Select(long.Parse).ToArray()))
            {
                var avatar = player.Avatar == null ? "no avatar" : $"{player.Avatar.Width}x{player.Avatar.Height}";
                Console.WriteLine($"{player.Steam64Id} {player.PersonaName} {player.ProfileUrl} {avatar}");
            }
        }
    }
}
