/*
 * DirectorInterface: the camera keys pressed on the X display as a user would (xdotool), read back only
 * while the game stand-in's window is in front; Pause and the one-frame step; the settings getters;
 * Deactivate. HitBoxViewerInterface: the order of its feature flags.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading;
using EasyHook;
using MelmeNo.Injector.Remotes;
using MelmeNo.Remote;
using Xunit;

namespace MelmeNo.Tests
{
    /// <summary>
    /// Each test drives one interface that is already active, sends real key presses and releases
    /// to the display by starting xdotool, and polls the interface's fields until the hook's thread
    /// has caught up. The constructor brings the window named exactly SSFIVAE to the front before
    /// any key is sent. Dispose deactivates the interface and releases every camera key, so nothing
    /// held in one test reaches the next. The getter tests set public bool fields by reflection one
    /// at a time and check where the single true value comes out.
    /// </summary>
    [Collection("Game")]
    public class DirectorInterfaceTests : IDisposable
    {
        /// <summary>
        /// The tests rely on u, j, h and k giving ZIn, ZOut, Left and Right, and on y, h, m, u and
        /// 8 together setting Up, Left, RollR, ZIn and ZoomIn.
        /// </summary>
        private const string CameraKeys = "u j h k y i m n 7 8";
        private readonly DirectorInterface _director = new DirectorInterface { Active = true };

        public DirectorInterfaceTests(GameFixture game)
        {
            // --sync makes xdotool wait until the window exists and has focus, so the first key of
            // a test is not sent to another window.
            Xdotool("search --sync --onlyvisible --name ^SSFIVAE$ windowfocus --sync");
        }

        public void Dispose()
        {
            _director.Deactivate();
            // The interface is deactivated first, so these releases only clear what the display
            // holds down.
            Xdotool("keyup " + CameraKeys);
        }

        /// <summary>
        /// Runs xdotool on the test display; a search that finds no window is given up after five seconds.
        /// </summary>
        private static void Xdotool(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
            {
                // WaitForExit returns false on timeout, and killing the process keeps a --sync
                // search that never matches from hanging the test.
                if (!process.WaitForExit(5000))
                    process.Kill();
            }
        }

        /// <summary>
        /// Waits (bounded) for the hook's thread to hand the keys over.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            // The condition is checked before each sleep, so a state already reached returns at
            // once; at the deadline it returns without throwing and leaves the failure to the
            // assertion that follows.
            for (var deadline = DateTime.Now.AddSeconds(3); !condition() && DateTime.Now < deadline;)
                Thread.Sleep(5);
        }

        /// <summary>
        /// Sets the named fields so that only the one at index is true, and returns that pattern.
        /// </summary>
        private static bool[] OnlyOneSet(object target, string[] fields, int index)
        {
            // GetField without binding flags finds only public fields, so each name must be a
            // public bool field of the target; for index 2 of ten names the pattern is false,
            // false, true, then seven false.
            foreach (var field in fields)
                target.GetType().GetField(field).SetValue(target, field == fields[index]);
            return fields.Select(field => field == fields[index]).ToArray();
        }

        /// <summary>
        /// Ordered as the keys in CameraKeys; KeyboardState below keeps GetKeyboardState's
        /// parameter order instead, where ZoomIn comes before ZoomOut.
        /// </summary>
        private bool[] Flags => new[] { _director.ZIn, _director.ZOut, _director.Left, _director.Right, _director.Up, _director.Down, _director.RollR, _director.RollL, _director.ZoomOut, _director.ZoomIn };

        private bool[] KeyboardState()
        {
            _director.GetKeyboardState(out var up, out var down, out var left, out var right, out var rollR, out var rollL, out var zIn, out var zOut, out var zoomIn, out var zoomOut);
            return new[] { up, down, left, right, rollR, rollL, zIn, zOut, zoomIn, zoomOut };
        }

        [Fact]
        public void RecordsTheCameraKeysWhileActive()
        {
            Xdotool("keydown " + CameraKeys);
            WaitFor(() => Flags.All(flag => flag));
            Assert.All(Flags, Assert.True);

            Xdotool("keyup " + CameraKeys);
            WaitFor(() => !Flags.Any(flag => flag));
            Assert.DoesNotContain(true, Flags);
        }

        [Fact]
        public void IgnoresTheKeysWithAModifierHeld()
        {
            // K, pressed last, shows that the hook has handed over the keys before it.
            Xdotool("key shift+u ctrl+j alt+h keydown k");
            WaitFor(() => _director.Right);
            // The first four Flags are ZIn, ZOut, Left and Right, so only k's Right may be set.
            Assert.Equal(new[] { false, false, false, true }, Flags.Take(4));
        }

        [Fact]
        public void IgnoresPressesAndReleasesWhileNotActive()
        {
            Xdotool("keydown u");
            WaitFor(() => _director.ZIn);
            // Cleared only after ZIn is seen, so the recorded press stays behind as the state to
            // check.
            _director.Active = false;

            Xdotool("keyup u keydown j key Pause");
            // Nothing is expected to change, so a fixed wait stands in for polling: the release of
            // u, the press of j and Pause all go unrecorded.
            Thread.Sleep(300);
            Assert.True(_director.ZIn);
            Assert.False(_director.ZOut || _director.Pause);
        }

        [Fact]
        public void HandsTheKeyboardStateOutOnlyWhileTheGameWindowIsInFront()
        {
            Xdotool("keydown y h m u 8");
            WaitFor(() => _director.ZoomIn);
            // In the order up, down, left, right, rollR, rollL, zIn, zOut, zoomIn, zoomOut, the
            // keys y h m u 8 give true at every other position, starting with the first.
            Assert.Equal(new[] { true, false, true, false, true, false, true, false, true, false }, KeyboardState());

            // The root window in front: every output is false, the stored flags stay.
            Xdotool("search --maxdepth 0 --name \"\" windowfocus");
            // The window in front is checked when the state is handed out, not when the keys were
            // recorded.
            Assert.DoesNotContain(true, KeyboardState());
            Assert.True(_director.Up && _director.Left && _director.RollR && _director.ZIn && _director.ZoomIn);
            Xdotool("keyup y h m u 8");
        }

        [Fact]
        public void PauseTogglesAndInsertArmsOneFrame()
        {
            Xdotool("key Pause");
            WaitFor(() => _director.Pause);
            Assert.True(_director.Pause);
            Xdotool("key Pause");
            WaitFor(() => !_director.Pause);
            Assert.False(_director.Pause);

            Xdotool("key Insert");
            WaitFor(() => _director.NextFrame);
            _director.GetPause(out var pause, out var nextFrame);
            // After Insert, GetPause hands out pause as true together with the armed step, though
            // two presses had toggled Pause off.
            Assert.Equal((true, true), (pause, nextFrame));
            _director.GetPause(out pause, out nextFrame);
            // The step is handed out once: after the first call nextFrame reads false, while pause
            // stays true.
            Assert.Equal((true, false), (pause, nextFrame));
        }

        [Fact]
        public void SettingsGettersHandOutTheFieldsInTheirParametersOrder()
        {
            _director.KeyboardSensitivity = 2;
            _director.MouseSensitivity = 3;
            _director.GetSensitivity(out var keyboardSensitivity, out var mouseSensitivity);
            Assert.Equal((2f, 3f), (keyboardSensitivity, mouseSensitivity));

            _director.CameraType = DirectorInterface.CameraTypeEnum.FreeRotate;
            _director.GetCamMode(out var cameraType);
            Assert.Equal(5u, cameraType);

            var camera = _director.CameraInformationModel = new CameraInformationModel();
            _director.GetStaticCamSettings(out var staticCamera);
            // Assert.Same shows the model is handed out as the same reference, not a copy.
            Assert.Same(camera, staticCamera);

            string[] order = { "CamLockP1", "CamLockP1Head", "CamLockP2", "CamLockP2Head", "CamAngleLockP1", "CamAngleLockP1Head", "CamAngleLockP2", "CamAngleLockP2Head", "CamLockFreeMovement", "CamLockFreeAngle" };
            for (int i = 0; i < order.Length; i++)
            {
                var expected = OnlyOneSet(_director, order, i);
                // The model comes first, then the ten flags in the order of the list above.
                _director.GetFollowCamSettings(out var followCamera, out var a, out var b, out var c, out var d, out var e, out var f, out var g, out var h, out var j, out var k);
                Assert.Same(camera, followCamera);
                Assert.Equal(expected, new[] { a, b, c, d, e, f, g, h, j, k });
            }
        }

        [Fact]
        public void DeactivateStopsTheRecording()
        {
            _director.Deactivate();
            Xdotool("keydown u");
            Thread.Sleep(300);
            Assert.False(_director.ZIn);
        }

        [Fact]
        public void TheServedInterfaceHasNoLeaseToLoseItsSettingsTo()
        {
            string channel = null;
            // Given a null name, EasyHook makes one up and writes it back into channel.
            RemoteHooking.IpcCreateServer<DirectorInterface>(ref channel, WellKnownObjectMode.Singleton);
            var served = RemoteHooking.IpcConnectClient<DirectorInterface>(channel);
            served.CameraType = DirectorInterface.CameraTypeEnum.Static;
            // Read through the proxy after a call has gone through; a null lease means the served
            // object has no lifetime that could run out between calls and drop its settings.
            var lease = served.GetLifetimeService();
            served.Deactivate();
            Assert.Null(lease);
        }

        [Fact]
        public void HitBoxViewerInterfaceGivesTheTenFlagsInItsDocumentedOrder()
        {
            string[] order = { "HurtBoxes", "StrikeBoxes", "ProjectileBoxes", "ThrowBoxes", "ProximityBoxes", "PushBoxes", "DebugData", "Active", "ChargeIndicators", "PositionBoxes" };
            var hitBoxViewer = new HitBoxViewerInterface();
            for (int i = 0; i < order.Length; i++)
            {
                var expected = OnlyOneSet(hitBoxViewer, order, i);
                hitBoxViewer.GetEnabledFeatures(out var features);
                // GetEnabledFeatures hands out the ten flags as one array in the order of the
                // list, checked one true position at a time.
                Assert.Equal(expected, features);
            }
        }
    }
}
