/*
 * The user32 calls the tools share: the cursor, the window in front and its title, and a
 * window's rectangle.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MelmeNo.Common.Utilities
{
    public static class NativeUtilities
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeRect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        public static extern int ShowCursor(bool show);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        private static extern bool NativeGetWindowRect(IntPtr hWnd, out NativeRect rect);

        /// <summary>
        /// Fills the WPF rectangle with the window's screen position and size.
        /// </summary>
        public static bool GetWindowRect(IntPtr hWnd, ref System.Windows.Rect rect)
        {
            NativeRect native;
            if (!NativeGetWindowRect(hWnd, out native))
                return false;

            rect = new System.Windows.Rect(native.Left, native.Top, native.Right - native.Left, native.Bottom - native.Top);
            return true;
        }

        /// <summary>
        /// Window style index and the child style that GameViewModel gives the game window when it
        /// docks it into its host.
        /// </summary>
        public const int GWL_STYLE = -16;
        public const int WS_CHILD = 0x40000000;
        public const int WS_VISIBLE = 0x10000000;

        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);
    }
}
