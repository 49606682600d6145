/*
 * Example: the host's part of the Director, with the SSFIV stand-in running. Writes the two players'
 * positions into the game, serves a DirectorInterface with a camera model over IPC, injects
 * MelmeNo.Director through the EasyHook stand-in, then calls the installed Present hook once per
 * frame as the game would, for each camera mode in turn, and prints the camera SF4Memory reads
 * back. At the end it clears Active, and Run returns and removes the hook.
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

namespace DirectorExample
{
    public static class Program
    {

        public static void Main()
        {
            var game = new SF4Memory();
            while (!(game.OpenSF4Process() && game.ReadUInt(game.BaseAddress + 0x6A0EB0) != 0))
                Thread.Sleep(100);

            // Player 1 on the left, player 2 on the right: body X, Y, then head X, Y.
            foreach (var (slot, x, headY) in new[] { (0x8, -1.5f, 1.6f), (0xC, 1.5f, 1.7f) })
            {
                game.Write(game.BaseAddress + 0x6A0E8C, new[] { slot, 0x70 }, x);
                game.Write(game.BaseAddress + 0x6A0E8C, new[] { slot, 0x74 }, 0f);
                game.Write(game.BaseAddress + 0x6A0E8C, new[] { slot, 0x16F0 }, x);
                game.Write(game.BaseAddress + 0x6A0E8C, new[] { slot, 0x16F4 }, headY);
            }

            string channel = null;
            RemoteHooking.IpcCreateServer<DirectorInterface>(ref channel, WellKnownObjectMode.Singleton);
            var director = RemoteHooking.IpcConnectClient<DirectorInterface>(channel);
            director.CameraInformationModel = new CameraInformationModel { PositionX = 0.5f, PositionY = 0.25f, PositionZ = -3, TargetX = 0.25f, TargetY = 1, TargetZ = 0, Zoom = 0.8f, Roll = 0.1f };

            // The game's device: Present is the function at 0x44 in its function table.
            var device = new Device(new Direct3D(), 0, DeviceType.Hardware, IntPtr.Zero, CreateFlags.HardwareVertexProcessing,
                new PresentParameters { BackBufferWidth = 640, BackBufferHeight = 480 });
            var present = (IntPtr)Marshal.ReadInt32((IntPtr)Marshal.ReadInt32(device.ComPointer) + 0x44);

            var library = typeof(MelmeNo.Director.Main).Assembly.Location;
            RemoteHooking.Inject(Process.GetProcessesByName("SSFIV")[0].Id, library, library, channel);
            // Run sets Active once its hook is in place.
            while (!director.Active)
                Thread.Sleep(10);

            void Frame() => LocalHook.GetInstalled(present).Call(device.ComPointer, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

            foreach (var mode in new[] { DirectorInterface.CameraTypeEnum.Static, DirectorInterface.CameraTypeEnum.Follow, DirectorInterface.CameraTypeEnum.Free, DirectorInterface.CameraTypeEnum.Default })
            {
                director.CameraType = mode;
                // Free mode: the forward camera key held (the game window is in front under Xvfb).
                director.ZIn = mode == DirectorInterface.CameraTypeEnum.Free;
                for (var frame = 0; frame < 10; frame++)
                    Frame();

                var camera = game.GetCameraInfo();
                Console.WriteLine($"{mode}: position ({camera.PositionX}, {camera.PositionY}, {camera.PositionZ}) target ({camera.TargetX}, {camera.TargetY}, {camera.TargetZ}) zoom {camera.Zoom} roll {camera.Roll}");
            }

            director.Active = false;
            Frame();
            while (LocalHook.GetInstalled(present) != null)
                Thread.Sleep(10);
            Console.WriteLine("Active cleared: Run returned and removed the Present hook.");
        }
    }
}
