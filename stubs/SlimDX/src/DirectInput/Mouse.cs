/*
 * Stand-in for SlimDX.DirectInput's DirectInput, Mouse and MouseState: a plain mouse device. With an
 * X11 display it reports the pointer's motion since the previous read (XQueryPointer) and the held
 * buttons (0 left, 1 right, 2 middle); without one, or for the wheel and button 3, it reports nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace SlimDX.DirectInput
{
    /// <summary>
    /// The DirectInput object devices are created from.
    /// </summary>
    public class DirectInput : IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The system mouse.
    /// </summary>
    public class Mouse : IDisposable
    {
        private IntPtr _display;
        private int _lastX;
        private int _lastY;

        public Mouse(DirectInput directInput)
        {
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(string displayName);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XDefaultRootWindow(IntPtr display);

        [DllImport("libX11.so.6")]
        private static extern bool XQueryPointer(IntPtr display, IntPtr window, out IntPtr root, out IntPtr child, out int rootX, out int rootY, out int windowX, out int windowY, out uint mask);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);

        /// <summary>
        /// Starts reading the device; motion counts from here.
        /// </summary>
        public Result Acquire()
        {
            if (_display == IntPtr.Zero && !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                _display = XOpenDisplay(null);
            if (_display != IntPtr.Zero)
                Query(out _lastX, out _lastY);
            return new Result(0);
        }

        /// <summary>
        /// Motion since the previous read and the buttons held now.
        /// </summary>
        public MouseState GetCurrentState()
        {
            var state = new MouseState();
            if (_display == IntPtr.Zero)
                return state;

            var mask = Query(out var x, out var y);
            state.X = x - _lastX;
            state.Y = y - _lastY;
            _lastX = x;
            _lastY = y;
            state.Buttons[0] = (mask & (1 << 8)) != 0;
            state.Buttons[1] = (mask & (1 << 10)) != 0;
            state.Buttons[2] = (mask & (1 << 9)) != 0;
            return state;
        }

        public void Dispose()
        {
            if (_display != IntPtr.Zero)
                XCloseDisplay(_display);
            _display = IntPtr.Zero;
        }

        private uint Query(out int x, out int y)
        {
            XQueryPointer(_display, XDefaultRootWindow(_display), out _, out _, out x, out y, out _, out _, out var mask);
            return mask;
        }
    }

    /// <summary>
    /// One read of the mouse.
    /// </summary>
    public class MouseState
    {
        internal readonly bool[] Buttons = new bool[8];

        /// <summary>
        /// Horizontal motion.
        /// </summary>
        public int X { get; internal set; }

        /// <summary>
        /// Vertical motion.
        /// </summary>
        public int Y { get; internal set; }

        /// <summary>
        /// Wheel motion.
        /// </summary>
        public int Z { get; internal set; }

        /// <summary>
        /// Whether the button is held.
        /// </summary>
        public bool IsPressed(int button) => Buttons[button];
    }
}
