/*
 * Stand-in for SlimDX.Direct3D9's Direct3D (the IDirect3D9 factory), plus the device enums and
 * present parameters that its callers pass when they create a device.
 */
using System;

namespace SlimDX.Direct3D9
{
    /// <summary>
    /// The Direct3D 9 object devices are created from.
    /// </summary>
    public class Direct3D : IDisposable
    {
        public Direct3D()
        {
            Console.WriteLine("Direct3D9: Direct3D created");
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// D3DDEVTYPE.
    /// </summary>
    public enum DeviceType
    {
        Hardware = 1,
        Reference = 2,
        Software = 3,
        NullReference = 4
    }

    /// <summary>
    /// D3DCREATE flags.
    /// </summary>
    [Flags]
    public enum CreateFlags
    {
        None = 0,
        FpuPreserve = 0x2,
        Multithreaded = 0x4,
        PureDevice = 0x10,
        SoftwareVertexProcessing = 0x20,
        HardwareVertexProcessing = 0x40,
        MixedVertexProcessing = 0x80
    }

    /// <summary>
    /// The back buffer the device presents.
    /// </summary>
    public class PresentParameters
    {
        public int BackBufferWidth { get; set; }

        public int BackBufferHeight { get; set; }
    }

    /// <summary>
    /// The area of the render target drawn to.
    /// </summary>
    public partial struct Viewport
    {
        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
