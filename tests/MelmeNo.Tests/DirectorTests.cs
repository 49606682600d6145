/*
 * Tests of MelmeNo.Director against the SSFIV stand-in, through its Present hook as the game calls
 * it. Each test does the host's part: serves a DirectorInterface over IPC, injects MelmeNo.Director
 * through the EasyHook stand-in, then calls the installed Present hook once per frame and reads the
 * game back through SF4Memory. Dispose clears Active, so Run ends and removes the hook.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Threading;
using EasyHook;
using MelmeNo.Common.Utilities;
using MelmeNo.Injector.Remotes;
using MelmeNo.Remote;
using SlimDX.Direct3D9;
using Xunit;

namespace MelmeNo.Tests
{
    /// <summary>
    /// The constructor first puts back game state an earlier test may have changed, namely the
    /// pause flag, the camera code bytes and the cinematic and shake settings, and focuses the game
    /// window, so every test begins from the same memory. A test then sets the interface's fields,
    /// calls Frame to run one hooked Present, and reads the outcome straight afterwards. Camera
    /// values are compared with a tolerance, code bytes and words exactly.
    /// </summary>
    [Collection("Game")]
    public class DirectorTests : IDisposable
    {
        /// <summary>
        /// Offsets added to the game's base address; Player follows Stats through the slot and
        /// field offsets given there.
        /// </summary>
        private const int Stats = 0x6A0E8C;
        private const int PauseFlag = 0x697484 + 0xAE00;
        private const int CameraLock = 0x695498 + 0xAE00;

        /// <summary>
        /// The bytes expected at 0x57274E while the Default camera type is in force and after Run
        /// has ended.
        /// </summary>
        private static readonly byte[] CamFunctionBytes = { 0x66, 0x0F, 0xD6, 0x88, 0x90, 0x00, 0x00, 0x00 };

        private readonly SF4Memory _game;
        private readonly DirectorInterface _director;
        private readonly Device _device;
        private readonly IntPtr _present;
        private readonly LocalHook _hook;

        public DirectorTests(GameFixture game)
        {
            _game = game.Memory;
            _game.Write(_game.BaseAddress + PauseFlag, 0);
            _game.CinematicCamera(true);
            _game.SetCamShake(true);
            _game.ApplyNOPToCamFunction(false);
            Xdotool("search --name SSFIVAE windowfocus --sync");

            string channel = null;
            // The same generated name is passed to Inject, so Run connects to this server.
            RemoteHooking.IpcCreateServer<DirectorInterface>(ref channel, WellKnownObjectMode.Singleton);
            _director = RemoteHooking.IpcConnectClient<DirectorInterface>(channel);
            _director.CameraInformationModel = new CameraInformationModel { Zoom = 1 };

            // The game's device; its function table holds the Present address that Run hooks.
            _device = new Device(new Direct3D(), 0, DeviceType.Hardware, IntPtr.Zero, CreateFlags.HardwareVertexProcessing,
                new PresentParameters { BackBufferWidth = 640, BackBufferHeight = 480 });
            // The first pointer of the device object leads to its function table, and the entry
            // 0x44 bytes in is read; ReadInt32 and the casts take pointers as 32 bits wide.
            _present = (IntPtr)Marshal.ReadInt32((IntPtr)Marshal.ReadInt32(_device.ComPointer) + 0x44);

            RemoteHooking.Inject(Process.GetProcessesByName("SSFIV")[0].Id, typeof(Director.Main).Assembly.Location,
                typeof(Director.Main).Assembly.Location, channel);
            // Run sets Active once its hook is in place.
            Assert.True(SpinWait.SpinUntil(() => _director.Active, 10000));
            _hook = LocalHook.GetInstalled(_present);
        }

        public void Dispose()
        {
            // When a test has already seen the hook removed, there is no Run left to stop.
            if (LocalHook.GetInstalled(_present) != _hook)
                return;
            _director.Active = false;
            // Run only notices the cleared Active on a Present, so one more frame is needed before
            // the hook can go.
            Frame();
            SpinWait.SpinUntil(() => LocalHook.GetInstalled(_present) != _hook, 5000);
        }

        /// <summary>
        /// One Present of the game's device, through whatever is installed at its address.
        /// </summary>
        private int Frame(IntPtr sourceRect = default(IntPtr))
        {
            // Present's arguments: the device, the source rectangle, and null for destination
            // rectangle, window override and dirty region; the result is its HRESULT, 0 on
            // success.
            return (int)LocalHook.GetInstalled(_present).Call(_device.ComPointer, sourceRect, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }

        private static void Xdotool(string arguments)
        {
            // Through sh -c, so an argument may use command substitution, as the focus test does;
            // unlike the other helper it waits without a limit.
            Process.Start(new ProcessStartInfo("sh", "-c \"xdotool " + arguments + "\"") { UseShellExecute = false }).WaitForExit();
        }

        private void Player(int player, float x, float y, float headX, float headY)
        {
            // Player 1 uses slot 0x8; any other number, not only 2, selects 0xC.
            var slot = player == 1 ? 0x8 : 0xC;
            _game.Write(_game.BaseAddress + Stats, new[] { slot, 0x70 }, x);
            _game.Write(_game.BaseAddress + Stats, new[] { slot, 0x74 }, y);
            _game.Write(_game.BaseAddress + Stats, new[] { slot, 0x16F0 }, headX);
            _game.Write(_game.BaseAddress + Stats, new[] { slot, 0x16F4 }, headY);
        }

        private void Camera(float x, float y, float z, float targetX, float targetY, float targetZ)
        {
            _game.SetCamX(x);
            _game.SetCamY(y);
            _game.SetCamZ(z);
            _game.SetCamTargetX(targetX);
            _game.SetCamTargetY(targetY);
            _game.SetCamTargetZ(targetZ);
        }

        private static void AssertCamera(CameraInformationModel camera, float x, float y, float z, float targetX, float targetY, float targetZ, float zoom, float roll)
        {
            Assert.Equal(new[] { x, y, z, targetX, targetY, targetZ, zoom, roll },
                new[] { camera.PositionX, camera.PositionY, camera.PositionZ, camera.TargetX, camera.TargetY, camera.TargetZ, camera.Zoom, camera.Roll },
                new FloatComparer());
        }

        private class FloatComparer : System.Collections.Generic.IEqualityComparer<float>
        {
            /// <summary>
            /// Equal when less than 1e-4 apart, so 0.75 and 0.75003 count as the same.
            /// </summary>
            public bool Equals(float a, float b) => Math.Abs(a - b) < 1e-4;

            public int GetHashCode(float value) => 0;
        }

        [Fact]
        public void StaticWritesTheModelIntoTheGameCameraAndAgainOnlyWhenItChanges()
        {
            _director.CameraType = DirectorInterface.CameraTypeEnum.Static;
            _director.CameraInformationModel = new CameraInformationModel { PositionX = 1, PositionY = 2, PositionZ = -3, TargetX = 4, TargetY = 5, TargetZ = 6, Zoom = 0.5f, Roll = 0.25f };
            Assert.Equal(0, Frame());
            AssertCamera(_game.GetCameraInfo(), 1, 2, -3, 4, 5, 6, 0.5f, 0.25f);

            // The game moves its camera; the same model is not written again.
            _game.SetCamX(9);
            Frame();
            Assert.Equal(9, _game.GetCameraPositionX());

            // A new model that differs only in Roll is written again in full, which also puts X
            // back from 9 to 1.
            _director.CameraInformationModel = new CameraInformationModel { PositionX = 1, PositionY = 2, PositionZ = -3, TargetX = 4, TargetY = 5, TargetZ = 6, Zoom = 0.5f, Roll = 0.5f };
            Frame();
            AssertCamera(_game.GetCameraInfo(), 1, 2, -3, 4, 5, 6, 0.5f, 0.5f);
        }

        [Fact]
        public void FollowPlacesCameraAndTargetAtThePlayersPlusOffsetsMirroredForThePlayerOnTheRight()
        {
            // The interface's defaults: camera at player 1's head, target at player 2's body.
            _director.CameraType = DirectorInterface.CameraTypeEnum.Follow;
            _director.CameraInformationModel = new CameraInformationModel { PositionX = 0.5f, PositionY = 0.25f, PositionZ = -4, TargetX = 0.125f, TargetY = 1, TargetZ = 2, Zoom = 0.75f, Roll = 0.1f };
            Player(1, -1, 0, -1.25f, 1.5f);
            Player(2, 1, 0.5f, 1.25f, 1.75f);
            // Camera at player 1's head (-1.25, 1.5) plus offset (0.5, 0.25) gives (-0.75, 1.75),
            // Z -4 from the model; target at player 2's body (1, 0.5), on the right, so its X
            // offset is subtracted to give 0.875, and Y is 0.5 + 1.
            Frame();
            AssertCamera(_game.GetCameraInfo(), -0.75f, 1.75f, -4, 1 - 0.125f, 1.5f, 2, 0.75f, 0.1f);

            // Sides swapped: player 1 stands right of player 2, so the offset at player 1 is mirrored.
            Player(1, 1, 0, 1.25f, 1.5f);
            Player(2, -1, 0.5f, -1.25f, 1.75f);
            // Now player 1's head X 1.25 minus 0.5 gives 0.75, and player 2's body on the left
            // adds 0.125 to -1.
            Frame();
            AssertCamera(_game.GetCameraInfo(), 0.75f, 1.75f, -4, -1 + 0.125f, 1.5f, 2, 0.75f, 0.1f);
        }

        [Fact]
        public void FollowAtBodiesAndTargetAtHead()
        {
            _director.CameraType = DirectorInterface.CameraTypeEnum.Follow;
            _director.CamLockP1Head = false;
            _director.CamLockP2 = true;
            _director.CamAngleLockP2 = false;
            _director.CamAngleLockP1Head = true;
            _director.CameraInformationModel = new CameraInformationModel { PositionX = 0.5f, PositionZ = -4, TargetX = 0.125f, Zoom = 1 };
            Player(1, -1, 0, -1.25f, 1.5f);
            Player(2, 1, 0.5f, 1.25f, 1.75f);
            // Camera at player 2's body (1, 0.5), on the right, so X is 1 - 0.5 and Y 0.5 + 0;
            // target at player 1's head, on the left, so -1.25 + 0.125 and 1.5; zoom 1 and roll 0
            // come from the model.
            Frame();
            AssertCamera(_game.GetCameraInfo(), 1 - 0.5f, 0.5f, -4, -1.25f + 0.125f, 1.5f, 0, 1, 0);
        }

        [Fact]
        public void FreeMovesWithTheCameraKeysTurnsWithTheMouseAndWritesZoomAndRoll()
        {
            Camera(1, 2, 3, 1, 2, 4);
            _game.SetCamZoom(5);
            _game.SetCamRoll(7);
            // With the pointer at 320, 240 the first frame turns the view by nothing.
            Xdotool("mousemove 320 240");
            _director.CameraType = DirectorInterface.CameraTypeEnum.Free;
            _director.ZIn = true;
            Frame();
            // ZIn moves camera and target together by 0.1 along the view, here +Z; the game's zoom
            // 5 and roll 7 are replaced by the model's zoom 1 and a roll of 0.
            AssertCamera(_game.GetCameraInfo(), 1, 2, 3.1f, 1, 2, 4.1f, 1, 0);

            // 200 pixels to the right turn the view by one radian about Y.
            _director.ZIn = false;
            _director.RollL = true;
            Xdotool("mousemove 520 240");
            Frame();
            // RollL adds 0.05 to roll in one frame; the target is put one unit from the camera at
            // angle 1, so X is 1 + sin 1 and Z 3.1 + cos 1.
            AssertCamera(_game.GetCameraInfo(), 1, 2, 3.1f, 1 + (float)Math.Sin(1), 2, 3.1f + (float)Math.Cos(1), 1, 0.05f);
        }

        [Fact]
        public void FreeIgnoresKeysAndMouseWhileTheGameIsNotInFront()
        {
            Camera(1, 2, 3, 1, 2, 4);
            _game.SetCamZoom(5);
            _game.SetCamRoll(7);
            _director.CameraType = DirectorInterface.CameraTypeEnum.Free;
            _director.ZIn = true;
            Xdotool("windowfocus --sync $(xdotool search --maxdepth 0 '')");
            try
            {
                // The frame runs inside try so the game window gets focus back even if Present
                // throws, keeping the next test's keys aimed at it.
                Frame();
            }
            finally
            {
                Xdotool("search --name SSFIVAE windowfocus --sync");
            }
            // Everything stays as set, zoom 5 and roll 7 included: nothing is written while
            // another window is in front.
            AssertCamera(_game.GetCameraInfo(), 1, 2, 3, 1, 2, 4, 5, 7);
        }

        [Fact]
        public void LeavingDefaultAppliesTheCameraNopsAndGoingBackRestoresThem()
        {
            _director.CameraType = DirectorInterface.CameraTypeEnum.Static;
            Frame();
            // Leaving Default replaces the eight bytes at 0x57274E in that same frame.
            Assert.Equal(new byte[] { 0x90, 0x90, 0x90, 0x90, 0x90, 0x90, 0x90, 0x90 }, _game.ReadArrayOfBytes(0x57274E, 8));

            _director.CameraType = DirectorInterface.CameraTypeEnum.Default;
            Frame();
            Assert.Equal(CamFunctionBytes, _game.ReadArrayOfBytes(0x57274E, 8));
        }

        [Fact]
        public void DisableCamShakeAndCinematicCamWriteTheirCodeBytesOnChange()
        {
            _director.DisableCamShake = true;
            _director.DisableCinematicCam = true;
            Frame();
            Assert.Equal(new byte[] { 0xE9, 0x3B, 0x01, 0x00, 0x00, 0x90 }, _game.ReadArrayOfBytes(0x572B87, 6));
            Assert.Equal(new byte[] { 0xE9, 0x97, 0x00, 0x00, 0x00, 0x90 }, _game.ReadArrayOfBytes(0x554011, 6));

            // Only a change writes: bytes the game puts back stay while the setting holds.
            _game.SetCamShake(true);
            Frame();
            Assert.Equal(new byte[] { 0x0F, 0x84, 0x3A, 0x01, 0x00, 0x00 }, _game.ReadArrayOfBytes(0x572B87, 6));

            _director.DisableCinematicCam = false;
            Frame();
            // Turning the setting off writes the other bytes back in the next frame.
            Assert.Equal(new byte[] { 0x0F, 0x84, 0x96, 0x00, 0x00, 0x00 }, _game.ReadArrayOfBytes(0x554011, 6));
        }

        [Fact]
        public void PausePausesAndAFrameLaterReleasesTheCameraLock()
        {
            _game.Write(_game.BaseAddress + CameraLock, new[] { 0x32C }, 1);
            _game.Write(_game.BaseAddress + CameraLock, new[] { 0x42C }, 1);
            _director.Pause = true;
            Frame();
            // The pause flag is set in the same frame, while the camera lock words still hold 1.
            Assert.Equal(1u, _game.ReadUInt(_game.BaseAddress + PauseFlag));
            Assert.Equal(1u, _game.ReadUInt(_game.BaseAddress + CameraLock, new[] { 0x32C }));

            Frame();
            Assert.Equal(0u, _game.ReadUInt(_game.BaseAddress + CameraLock, new[] { 0x32C }));
            Assert.Equal(0u, _game.ReadUInt(_game.BaseAddress + CameraLock, new[] { 0x42C }));

            _director.Pause = false;
            Frame();
            // Clearing Pause writes 0 to the flag in the next frame.
            Assert.Equal(0u, _game.ReadUInt(_game.BaseAddress + PauseFlag));
        }

        [Fact]
        public void NextFrameRunsExactlyOneFrameAndPausesAgain()
        {
            _director.Pause = true;
            Frame();
            _director.NextFrame = true;
            Frame();
            // The frame after NextFrame is set lifts the pause and clears NextFrame on the
            // interface.
            Assert.Equal(0u, _game.ReadUInt(_game.BaseAddress + PauseFlag));
            Assert.False(_director.NextFrame);

            Frame();
            Assert.Equal(1u, _game.ReadUInt(_game.BaseAddress + PauseFlag));
            Frame();
            Assert.Equal(1u, _game.ReadUInt(_game.BaseAddress + PauseFlag));
        }

        [Fact]
        public void ASourceRectangleWithNoDestinationIsPresented()
        {
            var source = Marshal.AllocHGlobal(16);
            // Sixteen bytes hold the rectangle as four ints, left, top, right and bottom: 0, 0,
            // 320, 240.
            Marshal.Copy(new[] { 0, 0, 320, 240 }, 0, source, 4);
            Assert.Equal(0, Frame(source));
            Marshal.FreeHGlobal(source);
        }

        [Fact]
        public void ClearingActiveEndsRunOneFrameLaterAndRemovesTheHook()
        {
            _director.CameraType = DirectorInterface.CameraTypeEnum.Static;
            Frame();
            _director.Active = false;
            Thread.Sleep(200);
            Assert.Same(_hook, LocalHook.GetInstalled(_present));

            Frame();
            // Dispose then finds a different hook installed and returns at once.
            Assert.True(SpinWait.SpinUntil(() => LocalHook.GetInstalled(_present) != _hook, 5000));
            // Run's ending puts back the camera code bytes that Static had replaced, as in
            // Default.
            Assert.Equal(CamFunctionBytes, _game.ReadArrayOfBytes(0x57274E, 8));
        }
    }
}
