/*
 * Stand-in for SlimDX.Direct3D9's Device: a plain device that draws nothing and prints what it is
 * asked to do. Its COM object lies below 2 GB, and its first field points to the function table that
 * all devices share (119 slots of IDirect3DDevice9; slot 17, at 0x44, is Present), as in a 32-bit
 * process. Each slot holds the address of an entry of its own in that memory, so the Present slot
 * gives the address a hook for Present is set at. Partial, so that drawing members can live in
 * files of their own.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SlimDX.Direct3D9
{
    /// <summary>
    /// A Direct3D 9 device.
    /// </summary>
    public partial class Device : IDisposable
    {
        /// <summary>
        /// IDirect3DDevice9 has 119 methods.
        /// </summary>
        private const int TableSlots = 119;

        /// <summary>
        /// The devices made so far, by COM pointer.
        /// </summary>
        private static readonly ConcurrentDictionary<IntPtr, Device> Devices = new ConcurrentDictionary<IntPtr, Device>();

        /// <summary>
        /// The shared function table.
        /// </summary>
        private static readonly Lazy<IntPtr> FunctionTable = new Lazy<IntPtr>(CreateFunctionTable);

        /// <summary>
        /// Creates a device presenting the first back buffer's size.
        /// </summary>
        public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
        {
            ComPointer = LowMemory.Allocate(4);
            Marshal.WriteInt32(ComPointer, FunctionTable.Value.ToInt32());
            Viewport = new Viewport { Width = presentParameters[0].BackBufferWidth, Height = presentParameters[0].BackBufferHeight };
            Devices[ComPointer] = this;
            Console.WriteLine($"Direct3D9: device 0x{ComPointer.ToInt64():X} created (adapter {adapter}, {deviceType}, {createFlags}, {Viewport.Width}x{Viewport.Height})");
        }

        private Device(IntPtr comPointer)
        {
            ComPointer = comPointer;
        }

        /// <summary>
        /// The device's COM object.
        /// </summary>
        public IntPtr ComPointer { get; }

        /// <summary>
        /// The area drawn to.
        /// </summary>
        public Viewport Viewport { get; set; }

        /// <summary>
        /// The device behind a COM pointer.
        /// </summary>
        public static Device FromPointer(IntPtr pointer)
        {
            return Devices.GetOrAdd(pointer, p => new Device(p));
        }

        /// <summary>
        /// Presents the whole back buffer.
        /// </summary>
        public Result Present()
        {
            Console.WriteLine($"Direct3D9: device 0x{ComPointer.ToInt64():X} Present()");
            return new Result(0);
        }

        /// <summary>
        /// Presents the source rectangle into the destination rectangle.
        /// </summary>
        public Result Present(Rectangle sourceRectangle, Rectangle destinationRectangle)
        {
            Console.WriteLine($"Direct3D9: device 0x{ComPointer.ToInt64():X} Present({sourceRectangle}, {destinationRectangle})");
            return new Result(0);
        }

        /// <summary>
        /// Presents the source rectangle into the destination rectangle of another window.
        /// </summary>
        public Result Present(Rectangle sourceRectangle, Rectangle destinationRectangle, IntPtr windowOverride)
        {
            Console.WriteLine($"Direct3D9: device 0x{ComPointer.ToInt64():X} Present({sourceRectangle}, {destinationRectangle}, window 0x{windowOverride.ToInt64():X})");
            return new Result(0);
        }

        /// <summary>
        /// Ends the scene.
        /// </summary>
        public Result EndScene()
        {
            Console.WriteLine($"Direct3D9: device 0x{ComPointer.ToInt64():X} EndScene()");
            return new Result(0);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The table and, after it, one 4-byte entry per slot that the slot points to.
        /// </summary>
        private static IntPtr CreateFunctionTable()
        {
            var table = LowMemory.Allocate(TableSlots * 4 * 2);
            for (var slot = 0; slot < TableSlots; slot++)
                Marshal.WriteInt32(table + slot * 4, (table + (TableSlots + slot) * 4).ToInt32());
            return table;
        }
    }
}
