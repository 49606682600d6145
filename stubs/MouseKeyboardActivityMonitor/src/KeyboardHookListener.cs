/*
 * Stand-in for the keyboard hook library's KeyboardHookListener: a global keyboard hook on X11.
 * The X RECORD extension (libXtst) hands over every key pressed or released on the display,
 * whichever window has focus; a background thread raises each as KeyDown/KeyUp (Keys with the
 * Shift, Control and Alt bits in KeyData) and KeyPress for the keys that type a character.
 * With no display it raises nothing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using MouseKeyboardActivityMonitor.WinApi;

namespace MouseKeyboardActivityMonitor
{
    public class KeyboardHookListener : IDisposable
    {
        #region X11

        private const string X11 = "libX11.so.6";
        private const string Xtst = "libXtst.so.6";

        private const byte KeyPressEvent = 2;
        private const byte KeyReleaseEvent = 3;
        private const int FromServer = 0;
        private const int StartOfData = 4;
        private static readonly IntPtr AllClients = (IntPtr)3;

        [StructLayout(LayoutKind.Sequential)]
        private struct XRecordInterceptData
        {
            public IntPtr IdBase;
            public IntPtr ServerTime;
            public IntPtr ClientSeq;
            public int Category;
            public int ClientSwapped;
            public IntPtr Data;
            public IntPtr DataLength;
        }

        private delegate void XRecordInterceptProc(IntPtr closure, IntPtr recorded);

        [DllImport(X11)]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport(X11)]
        private static extern int XCloseDisplay(IntPtr display);

        [DllImport(X11)]
        private static extern int XSync(IntPtr display, bool discard);

        [DllImport(X11)]
        private static extern int XFree(IntPtr data);

        [DllImport(X11)]
        private static extern IntPtr XkbKeycodeToKeysym(IntPtr display, byte keycode, int group, int level);

        [DllImport(Xtst)]
        private static extern IntPtr XRecordAllocRange();

        [DllImport(Xtst)]
        private static extern IntPtr XRecordCreateContext(IntPtr display, int datumFlags, IntPtr[] clients, int clientCount, IntPtr[] ranges, int rangeCount);

        [DllImport(Xtst)]
        private static extern int XRecordEnableContextAsync(IntPtr display, IntPtr context, XRecordInterceptProc callback, IntPtr closure);

        [DllImport(Xtst)]
        private static extern void XRecordProcessReplies(IntPtr display);

        [DllImport(Xtst)]
        private static extern int XRecordDisableContext(IntPtr display, IntPtr context);

        [DllImport(Xtst)]
        private static extern int XRecordFreeContext(IntPtr display, IntPtr context);

        [DllImport(Xtst)]
        private static extern void XRecordFreeData(IntPtr recorded);

        #endregion

        /// <summary>
        /// Keysyms (X11/keysymdef.h) that are not a letter, digit, function or keypad digit key.
        /// </summary>
        private static readonly Dictionary<long, Keys> NamedKeys = new Dictionary<long, Keys>
        {
            { 0x20, Keys.Space }, { 0x27, Keys.OemQuotes }, { 0x2c, Keys.Oemcomma }, { 0x2d, Keys.OemMinus },
            { 0x2e, Keys.OemPeriod }, { 0x2f, Keys.OemQuestion }, { 0x3b, Keys.OemSemicolon }, { 0x3d, Keys.Oemplus },
            { 0x5b, Keys.OemOpenBrackets }, { 0x5c, Keys.OemPipe }, { 0x5d, Keys.OemCloseBrackets }, { 0x60, Keys.Oemtilde },
            { 0xff08, Keys.Back }, { 0xff09, Keys.Tab }, { 0xff0d, Keys.Enter }, { 0xff13, Keys.Pause },
            { 0xff14, Keys.Scroll }, { 0xff1b, Keys.Escape }, { 0xff50, Keys.Home }, { 0xff51, Keys.Left },
            { 0xff52, Keys.Up }, { 0xff53, Keys.Right }, { 0xff54, Keys.Down }, { 0xff55, Keys.PageUp },
            { 0xff56, Keys.PageDown }, { 0xff57, Keys.End }, { 0xff61, Keys.PrintScreen }, { 0xff63, Keys.Insert },
            { 0xff67, Keys.Apps }, { 0xff7f, Keys.NumLock }, { 0xff8d, Keys.Enter }, { 0xffaa, Keys.Multiply },
            { 0xffab, Keys.Add }, { 0xffad, Keys.Subtract }, { 0xffae, Keys.Decimal }, { 0xffaf, Keys.Divide },
            { 0xffe1, Keys.LShiftKey }, { 0xffe2, Keys.RShiftKey }, { 0xffe3, Keys.LControlKey }, { 0xffe4, Keys.RControlKey },
            { 0xffe5, Keys.CapsLock }, { 0xffe9, Keys.LMenu }, { 0xffea, Keys.RMenu }, { 0xfe03, Keys.RMenu },
            { 0xffeb, Keys.LWin }, { 0xffec, Keys.RWin }, { 0xffff, Keys.Delete }
        };

        private readonly HashSet<Keys> _heldModifiers = new HashSet<Keys>();
        private readonly XRecordInterceptProc _callback;
        private IntPtr _control;
        private IntPtr _data;
        private IntPtr _context;
        private Thread _thread;
        private volatile bool _stop;
        private bool _started;

        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event KeyPressEventHandler KeyPress;

        public KeyboardHookListener(GlobalHooker hooker)
        {
            _callback = OnRecorded;
        }

        /// <summary>
        /// Setting it true hooks the display's keyboard; false unhooks it, after which no event is raised.
        /// </summary>
        public bool Enabled
        {
            get { return _thread != null; }
            set
            {
                if (value)
                    Start();
                else
                    Stop();
            }
        }

        private void Start()
        {
            if (_thread != null || (_control = XOpenDisplay(IntPtr.Zero)) == IntPtr.Zero)
                return;
            _data = XOpenDisplay(IntPtr.Zero);

            // Key presses and releases of every client, as the server takes them from the devices.
            IntPtr range = XRecordAllocRange();
            Marshal.WriteByte(range, 18, KeyPressEvent);
            Marshal.WriteByte(range, 19, KeyReleaseEvent);
            _context = XRecordCreateContext(_control, 0, new[] { AllClients }, 1, new[] { range }, 1);
            XFree(range);
            XSync(_control, false);

            // Recording runs from the start of data on: wait for it, so no key pressed after this returns is lost.
            _started = false;
            XRecordEnableContextAsync(_data, _context, _callback, IntPtr.Zero);
            for (DateTime deadline = DateTime.Now.AddSeconds(2); !_started && DateTime.Now < deadline; Thread.Sleep(1))
                XRecordProcessReplies(_data);

            _stop = false;
            _thread = new Thread(Listen) { IsBackground = true, Name = "KeyboardHookListener" };
            _thread.Start();
        }

        private void Stop()
        {
            if (_thread == null)
                return;
            _stop = true;
            if (_thread != Thread.CurrentThread)
                _thread.Join();
            _thread = null;
        }

        /// <summary>
        /// Hands the recorded keys to OnRecorded every few milliseconds until stopped, then unhooks.
        /// </summary>
        private void Listen()
        {
            while (!_stop)
            {
                XRecordProcessReplies(_data);
                Thread.Sleep(2);
            }
            XRecordDisableContext(_control, _context);
            XRecordFreeContext(_control, _context);
            XSync(_control, false);
            XCloseDisplay(_data);
            XCloseDisplay(_control);
        }

        private void OnRecorded(IntPtr closure, IntPtr recorded)
        {
            var intercept = (XRecordInterceptData)Marshal.PtrToStructure(recorded, typeof(XRecordInterceptData));
            if (intercept.Category == StartOfData)
                _started = true;
            else if (intercept.Category == FromServer && intercept.Data != IntPtr.Zero && !_stop)
                Raise((byte)(Marshal.ReadByte(intercept.Data, 0) & 0x7f), Marshal.ReadByte(intercept.Data, 1));
            XRecordFreeData(recorded);
        }

        /// <summary>
        /// Raises one recorded key event (the wire event's type and keycode).
        /// </summary>
        private void Raise(byte type, byte keycode)
        {
            bool down = type == KeyPressEvent;
            Keys key = ToKeys((long)XkbKeycodeToKeysym(_control, keycode, 0, 0));
            if (key == Keys.None)
                return;

            if (ModifierOf(key) != Keys.None)
            {
                if (down)
                    _heldModifiers.Add(key);
                else
                    _heldModifiers.Remove(key);
            }
            Keys modifiers = Keys.None;
            foreach (Keys held in _heldModifiers)
                modifiers |= ModifierOf(held);

            var args = new KeyEventArgs(key | modifiers);
            if (down)
                KeyDown?.Invoke(this, args);
            else
                KeyUp?.Invoke(this, args);

            if (!down)
                return;
            char character = ToChar((long)XkbKeycodeToKeysym(_control, keycode, 0, (modifiers & Keys.Shift) != 0 ? 1 : 0));
            if (character != '\0')
                KeyPress?.Invoke(this, new KeyPressEventArgs(character));
        }

        private static Keys ModifierOf(Keys key)
        {
            switch (key)
            {
                case Keys.LShiftKey:
                case Keys.RShiftKey:
                    return Keys.Shift;
                case Keys.LControlKey:
                case Keys.RControlKey:
                    return Keys.Control;
                case Keys.LMenu:
                case Keys.RMenu:
                    return Keys.Alt;
                default:
                    return Keys.None;
            }
        }

        private static Keys ToKeys(long keysym)
        {
            if (keysym >= 0x61 && keysym <= 0x7a)
                return (Keys)(keysym - 0x20);
            if (keysym >= 0x41 && keysym <= 0x5a || keysym >= 0x30 && keysym <= 0x39)
                return (Keys)keysym;
            if (keysym >= 0xffbe && keysym <= 0xffd5)
                return Keys.F1 + (int)(keysym - 0xffbe);
            if (keysym >= 0xffb0 && keysym <= 0xffb9)
                return Keys.NumPad0 + (int)(keysym - 0xffb0);
            Keys key;
            return NamedKeys.TryGetValue(keysym, out key) ? key : Keys.None;
        }

        /// <summary>
        /// The character a keysym types: Latin-1 ones as they are, and the keypad and control keys that type one.
        /// </summary>
        private static char ToChar(long keysym)
        {
            if (keysym >= 0x20 && keysym <= 0x7e || keysym >= 0xa0 && keysym <= 0xff)
                return (char)keysym;
            if (keysym >= 0xffaa && keysym <= 0xffb9)
                return (char)(keysym - 0xff80);
            switch (keysym)
            {
                case 0xff08: return '\b';
                case 0xff09: return '\t';
                case 0xff0d:
                case 0xff8d: return '\r';
                case 0xff1b: return '\x1b';
                default: return '\0';
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
