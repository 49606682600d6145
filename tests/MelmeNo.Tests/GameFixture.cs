/*
 * Starts a fresh game stand-in (stubs/SSFIV/SSFIV, built by stubs/build.sh) for the tests of the
 * "Game" collection, attaches an SF4Memory to it once its pointer skeleton is laid, and kills it
 * when the collection is done.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MelmeNo.Common.Utilities;
using Xunit;

namespace MelmeNo.Tests
{
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    public class GameFixture : IDisposable
    {
        private readonly Process _game;

        /// <summary>
        /// Attached to the running stand-in; tests write game values through it as the game would.
        /// </summary>
        public SF4Memory Memory { get; } = new SF4Memory();

        public GameFixture()
        {
            foreach (var stale in Process.GetProcessesByName("SSFIV"))
            {
                try { stale.Kill(); stale.WaitForExit(); } catch (InvalidOperationException) { }
            }

            _game = Process.Start(new ProcessStartInfo(Path.Combine(RepositoryRoot(), "stubs", "SSFIV", "SSFIV")) { UseShellExecute = false });

            // The stand-in lays the frame counter root last, so a nonzero root means the skeleton is there.
            var deadline = DateTime.Now.AddSeconds(10);
            while (!(Memory.OpenSF4Process() && Memory.ReadUInt(Memory.BaseAddress + 0x6A0EB0) != 0))
            {
                if (DateTime.Now > deadline || _game.HasExited)
                    throw new InvalidOperationException("The SSFIV stand-in did not come up (run stubs/build.sh, LD_LIBRARY_PATH=stubs/lib).");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The folder holding MelmeNo.sln, found upwards from the test assembly's own location.
        /// </summary>
        public static string RepositoryRoot()
        {
            var directory = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(GameFixture).Assembly.CodeBase).LocalPath));
            while (directory != null && !File.Exists(Path.Combine(directory.FullName, "MelmeNo.sln")))
                directory = directory.Parent;
            return directory?.FullName ?? throw new DirectoryNotFoundException("MelmeNo.sln not found above the test assembly.");
        }

        public void Dispose()
        {
            if (!_game.HasExited)
                _game.Kill();
            _game.WaitForExit();
            _game.Dispose();
        }
    }
}
