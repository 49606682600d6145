/*
 * Example: attaches to the running game (SSFIV; here the stand-in stubs/SSFIV/SSFIV) with
 * SF4Memory, gives player 1 full health and moves the camera as a player would, then prints
 * GetAllPlayerInfo's rows and GetCameraInfo.
 */
using System;
using MelmeNo.Common.Utilities;

namespace MemoryExample
{
    public static class Program
    {
        public static int Main()
        {
            var memory = new SF4Memory();
            if (!memory.OpenSF4Process())
            {
                Console.WriteLine("SSFIV is not running.");
                return 1;
            }

            memory.Write(memory.BaseAddress + 0x6A0E8C, new[] { 0x8, 0x6C30 }, 1000 * 65536);
            memory.SetCamX(1.5f);
            memory.SetCamZoom(40f);

            var rows = memory.GetAllPlayerInfo();
            Console.WriteLine("        health stun super ultra x y script frame interrupt character");
            Console.WriteLine("P1:     " + string.Join(" ", rows[0]));
            Console.WriteLine("P2:     " + string.Join(" ", rows[1]));
            Console.WriteLine("System: combo " + rows[2][0] + ", frame " + rows[2][1] + ", distance " + rows[2][2]);

            var camera = memory.GetCameraInfo();
            Console.WriteLine($"Camera: position ({camera.PositionX}, {camera.PositionY}, {camera.PositionZ}), target ({camera.TargetX}, {camera.TargetY}, {camera.TargetZ}), roll {camera.Roll}, zoom {camera.Zoom}");
            return 0;
        }
    }
}
