/*
 * SteamUtilities against the Steam Web API stand-in (stubs/SteamWebApi), started on a free loopback
 * port and reached through the http_proxy setting, as the README's command does.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using MelmeNo.Common.Utilities;
using Xunit;

namespace MelmeNo.Tests
{
    /// <summary>
    /// Starts the Python script on port 0 and reads back the port it actually bound. It then points
    /// http_proxy and the default proxy at that port. One instance serves a whole test class.
    /// </summary>
    public class SteamWebApiFixture : IDisposable
    {
        private readonly Process _server;
        private readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;

        public SteamWebApiFixture()
        {
            var script = Path.Combine(GameFixture.RepositoryRoot(), "stubs", "SteamWebApi", "steamwebapi.py");
            // Standard error is redirected so the child's diagnostics stay out of the test output.
            // It is drained below.
            _server = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" 0") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // The first line the script prints is split on colons, and the second field is used as
            // the port.
            var port = _server.StandardOutput.ReadLine().Split(':')[1];
            // Reads standard error asynchronously so the child cannot block on a full pipe.
            _server.BeginErrorReadLine();

            // Mono reads http_proxy once into the default proxy, so it is read again here.
            Environment.SetEnvironmentVariable("http_proxy", $"http://127.0.0.1:{port}");
            // Makes SteamUtilities' requests go to the script's port.
            WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
        }

        public void Dispose()
        {
            // Clears the environment variable and restores the proxy before stopping the server,
            // so later tests reach nothing through it.
            Environment.SetEnvironmentVariable("http_proxy", null);
            WebRequest.DefaultWebProxy = _proxy;
            _server.Kill();
            // Waits so the process has exited before the fixture is gone.
            _server.WaitForExit();
        }
    }

    /// <summary>
    /// IClassFixture shares one server across every test in this class.
    /// </summary>
    public class SteamUtilitiesTests : IClassFixture<SteamWebApiFixture>
    {
        /// <summary>
        /// Unknown is an id the server has no player for. Bare is one whose optional elements are
        /// missing.
        /// </summary>
        private const long Ryu = 76561197960287930, Ken = 76561197960435530, Bare = 76561197960265731, Unknown = 76561197960265999;

        [Fact]
        public void ArrayLookUpGivesOnePlayerPerElementInResponseOrder()
        {
            // Unknown has no element in the response, so two players come back, not three.
            var players = SteamUtilities.GetSteamPlayerInformation(new[] { Ken, Unknown, Ryu });

            Assert.Equal(new[] { Ken, Ryu }, Array.ConvertAll(players, p => p.Steam64Id));
            Assert.Equal(new[] { "Ken", "Ryu" }, Array.ConvertAll(players, p => p.PersonaName));
            // Ken's URL is the numeric profile form and Ryu's is a custom id.
            Assert.Equal(new[] { "http://steamcommunity.com/profiles/76561197960435530/", "http://steamcommunity.com/id/ryu/" }, Array.ConvertAll(players, p => p.ProfileUrl));
            // Each player carries their own avatar size.
            Assert.Equal(new[] { 64, 184 }, Array.ConvertAll(players, p => p.Avatar.Width));
            Assert.Equal(new[] { 64, 184 }, Array.ConvertAll(players, p => p.Avatar.Height));
        }

        [Fact]
        public void SingleLookUpGivesThatPlayer()
        {
            var player = SteamUtilities.GetSteamPlayerInformation(Ryu);

            Assert.Equal("Ryu", player.PersonaName);
            Assert.Equal(184, player.Avatar.Width);

            // An id the service has no player for gives the default value, not an exception.
            Assert.Null(SteamUtilities.GetSteamPlayerInformation(Unknown).PersonaName);
        }

        [Fact]
        public void MissingElementsFallBackToAliasEmptyUrlAndNoAvatar()
        {
            var player = SteamUtilities.GetSteamPlayerInformation(Bare);

            Assert.Equal(Bare, player.Steam64Id);
            Assert.Equal("Alias", player.PersonaName);
            // A missing profile URL gives an empty string, not null.
            Assert.Equal(string.Empty, player.ProfileUrl);
            Assert.Null(player.Avatar);
        }
    }
}
