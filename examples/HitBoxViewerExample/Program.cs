/*
 * Example: the host's part of the hit box viewer, against a running SSFIV stand-in. Writes a scene
 * into the game (Guile and Ryu with positions, health and interrupt frames, a strike box on hit
 * linked from player 1's hit box list, hurt and push boxes, Guile's charge, the camera), serves
 * HitBoxViewerInterface with the features named on the command line (hurt strike projectile throw
 * proximity push debug charge position), injects MelmeNo.HitBoxViewer through the EasyHook
 * stand-in and calls the Present hook it installs for a few frames; the SlimDX stand-in prints
 * what each frame draws.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Threading;
using EasyHook;
using MelmeNo.Common.Utilities;
using MelmeNo.Injector.Remotes;
using SlimDX.Direct3D9;

namespace HitBoxViewerExample
{
    public static class Program
    {
        private const int Stats = 0x6A0E8C;

        public static void Main(string[] args)
        {
            var game = new SF4Memory();
            if (!game.OpenSF4Process())
                throw new InvalidOperationException("Start the SSFIV stand-in first (stubs/SSFIV/SSFIV).");
            WriteScene(game);

            string channel = null;
            RemoteHooking.IpcCreateServer<HitBoxViewerInterface>(ref channel, WellKnownObjectMode.Singleton);
            var settings = RemoteHooking.IpcConnectClient<HitBoxViewerInterface>(channel);
            settings.HurtBoxes = args.Contains("hurt");
            settings.StrikeBoxes = args.Contains("strike");
            settings.ProjectileBoxes = args.Contains("projectile");
            settings.ThrowBoxes = args.Contains("throw");
            settings.ProximityBoxes = args.Contains("proximity");
            settings.PushBoxes = args.Contains("push");
            settings.DebugData = args.Contains("debug");
            settings.ChargeIndicators = args.Contains("charge");
            settings.PositionBoxes = args.Contains("position");

            var library = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MelmeNo.HitBoxViewer.dll");
            RemoteHooking.Inject(Process.GetProcessesByName("SSFIV")[0].Id, library, library, channel);
            while (!settings.Active)
                Thread.Sleep(10);

            // The game's device; its Present is the function the library hooked.
            var device = new Device(new Direct3D(), 0, DeviceType.Hardware, IntPtr.Zero, CreateFlags.HardwareVertexProcessing, new PresentParameters { BackBufferWidth = 1280, BackBufferHeight = 720 });
            var present = (IntPtr)Marshal.ReadInt32((IntPtr)Marshal.ReadInt32(device.ComPointer) + 68);
            for (var frame = 0; frame < 3; frame++)
            {
                Console.WriteLine($"--- frame {game.GetFrameCount()}");
                LocalHook.GetInstalled(present).Call(device.ComPointer, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                Thread.Sleep(1000 / 60);
            }

            settings.Active = false;
            while (LocalHook.GetInstalled(present) != null)
                Thread.Sleep(10);
        }

        /// <summary>
        /// A box as the game keeps it: corners A to D, 16 bytes apart, from x0/y0 to x1/y1 at depth
        /// 0; a whole 0xB0-byte record also gets 2 ("on hit") at 0xAC.
        /// </summary>
        private static byte[] Box(int length, float x0, float y0, float x1, float y1)
        {
            var bytes = new byte[length];
            var corners = new[] { x0, y0, x0, y1, x1, y1, x1, y0 };
            for (var i = 0; i < 4; i++)
            {
                BitConverter.GetBytes(corners[i * 2]).CopyTo(bytes, i * 16);
                BitConverter.GetBytes(corners[i * 2 + 1]).CopyTo(bytes, i * 16 + 4);
            }
            if (length == 0xB0)
                bytes[0xAC] = 2;
            return bytes;
        }

        private static void WriteScene(SF4Memory game)
        {
            var stats = game.BaseAddress + Stats;
            game.Write(game.BaseAddress + 0x6A03B8, 6); // player 1: Guile; player 2 stays Ryu (0)
            game.Write(game.BaseAddress + 0x6A0670, 0);
            game.Write(0xAAD7B4, BitConverter.GetBytes(0.16f)); // projection width and height
            game.Write(0xAAD7B8, BitConverter.GetBytes(0.09f));
            game.SetCamX(0f);
            game.SetCamY(1f);
            game.SetCamZ(-5f);
            game.SetCamTargetX(0f);
            game.SetCamTargetY(1f);
            game.SetCamTargetZ(0f);
            game.Write(game.BaseAddress + 0x6A0E90, new[] { 0x130 }, 2); // combo counter

            foreach (var (slot, x) in new[] { (0x8, -1f), (0xC, 1f) })
            {
                game.Write(stats, new[] { slot, 0x70 }, x);
                game.Write(stats, new[] { slot, 0x6C30 }, (slot == 0x8 ? 1000 : 850) * 65536); // health
                game.Write(stats, new[] { slot, 0x6C64 }, 120 * 65536); // stun
                game.Write(stats, new[] { slot, 0x2190 + 0x4CEA }, slot == 0x8 ? 5 : 8); // interrupt frame
                // Push box round the waist, hurt boxes at chest and head.
                game.Write(stats, new[] { slot, 0x2190 + 80 }, Box(60, x - 0.3f, 0f, x + 0.3f, 1.2f));
                game.Write(stats, new[] { slot, 0x2190 + 1680 }, Box(60, x - 0.25f, 0.8f, x + 0.25f, 1.3f));
                game.Write(stats, new[] { slot, 0x2190 + 1840 }, Box(60, x - 0.15f, 1.3f, x + 0.15f, 1.6f));
            }

            // Player 1's strike box: its record lies in the hit box list's structure, linked at 0x20.
            var record = game.CalculatePointer(stats, new[] { 0x8, 0x134, 0x100 });
            game.Write(stats, new[] { 0x8, 0x134, 0x100 }, Box(0xB0, -0.7f, 1.1f, 0.1f, 1.3f));
            game.Write(stats, new[] { 0x8, 0x134, 0x20 }, record);

            // Guile's two charges (down and back), 40 and 20 frames.
            game.Write(stats + 0x20, new[] { 0x8, 0x1594, 4 }, BitConverter.GetBytes((ushort)40));
            game.Write(stats + 0x20, new[] { 0x8, 0x1594, 4 + 16 }, BitConverter.GetBytes((ushort)20));
        }
    }
}
