/*
 * Holds camera and playback control state that another process reads through a MarshalByRefObject
 * whose lease never expires. A global keyboard hook, installed in the constructor, sets and clears
 * movement, roll and zoom flags while Active is true, toggles pause and requests single-frame
 * steps. The reader polls through the Get methods' out parameters. GetKeyboardState reports the
 * flags only while the foreground window's title equals a fixed string, and GetPause clears a
 * pending frame step once it has been reported. Deactivate removes the hook.
 */
using System;
using System.Text;
using MelmeNo.Remote;
using MouseKeyboardActivityMonitor;
using MouseKeyboardActivityMonitor.WinApi;
using System.Windows.Forms;
using MelmeNo.Common.Utilities;

namespace MelmeNo.Injector.Remotes
{
    public class DirectorInterface : MarshalByRefObject
    {
        /// <summary>
        /// Handed out unchanged by both GetStaticCamSettings and GetFollowCamSettings; nothing in
        /// this class assigns it, so it stays null until set from outside.
        /// </summary>
        public CameraInformationModel CameraInformationModel;

        /// <summary>
        /// GetCamMode sends this as its underlying uint, so member order fixes the numbers: Default
        /// is 0 and FreeRotate is 5.
        /// </summary>
        public enum CameraTypeEnum : uint
        {
            Default,
            Follow,
            Static,
            Free,
            FreeMove,
            FreeRotate
        }

        public CameraTypeEnum CameraType;

        /// <summary>
        /// GetFollowCamSettings passes the lock flags out as they are; by default they lock the
        /// angle to player 2 and the position to player 1's head.
        /// </summary>
        public bool CamAngleLockP1 = false;
        public bool CamAngleLockP1Head = false;
        public bool CamAngleLockP2 = true;
        public bool CamAngleLockP2Head = false;
        public bool DisableCamShake = false;
        public bool CamLockFreeAngle = false;
        public bool CamLockFreeMovement = false;
        public bool CamLockP1 = false;
        public bool CamLockP1Head = true;
        public bool CamLockP2 = false;
        public bool CamLockP2Head = false;
        public bool DisableCinematicCam;
        public float KeyboardSensitivity = 1;
        /// <summary>
        /// Gates both key handlers: while false, presses and releases leave every flag as it is.
        /// </summary>
        public bool Active = false;


        public float MouseSensitivity = 1;

        public float Zoom = 1;

        public float PositionX;
        public float PositionY;
        public float PositionZ;
        public float TargetX;
        public float TargetY;
        public float TargetZ;
        /// <summary>
        /// Held-key flags, set on key down and cleared on key up, so each reads true for as long as
        /// its key is held.
        /// </summary>
        public bool ZIn;
        public bool ZOut;
        public bool Left;
        public bool Right;
        public bool Up;
        public bool Down;
        public bool RollR;
        public bool RollL;

        public bool ZoomOut;
        public bool ZoomIn;

        /// <summary>
        /// Pause flips on each Pause key press; NextFrame is a one-shot request that GetPause
        /// clears after reporting it.
        /// </summary>
        public bool Pause;
        public bool NextFrame;
        public string[] RequiredAssemblies;

        /// <summary>
        /// A global hook sees keystrokes whichever window has focus, which is why GetKeyboardState
        /// checks the foreground window.
        /// </summary>
        private readonly KeyboardHookListener _keylistener;

        public DirectorInterface()
        {
            // Enabled in the initializer, so the hook is live before the handlers are attached on
            // the next lines.
            _keylistener = new KeyboardHookListener(new GlobalHooker()) { Enabled = true };
            _keylistener.KeyDown += KeyListenerKeyDown;
            _keylistener.KeyUp += KeyListenerKeyUp;
            _keylistener.KeyPress += KeyListenerKeyPress;
            WriteLine("Keyboard hook activated");
        }

        public override object InitializeLifetimeService()
        {
            // A null lease means remoting never expires this object, so the other process's proxy
            // stays valid for the life of this process.
            return null;
        }

        private string GetActiveWindowTitle()
        {
            // GetWindowText returns the number of characters copied, so a window with no title, or
            // a failed call, yields null rather than an empty string.
            const int nChars = 256;
            StringBuilder Buff = new StringBuilder(nChars);
            IntPtr handle = NativeUtilities.GetForegroundWindow();
            if (NativeUtilities.GetWindowText(handle, Buff, nChars) > 0)
            {
                return Buff.ToString();
            }
            return null;
        }

        private void KeyListenerKeyPress(object sender, KeyPressEventArgs e)
        {
            bool foreground;

            CheckIfForeground(out foreground);

        }

        private void KeyListenerKeyDown(object sender, KeyEventArgs e)
        {
            if (!Active)
                return;

            // KeyData includes modifier bits, so U pressed with Shift held is Keys.U | Keys.Shift
            // and sets nothing here.
            if (e.KeyData == Keys.U) ZIn = true;
            if (e.KeyData == Keys.J) ZOut = true;
            if (e.KeyData == Keys.H) Left = true;
            if (e.KeyData == Keys.K) Right = true;
            if (e.KeyData == Keys.Y) Up = true;
            if (e.KeyData == Keys.I) Down = true;
            if (e.KeyData == Keys.M) RollR = true;
            if (e.KeyData == Keys.N) RollL = true;

            if (e.KeyData == Keys.D7) ZoomOut = true;
            if (e.KeyData == Keys.D8) ZoomIn = true;

            if (e.KeyData == Keys.Pause) Pause = !Pause;
            // The !NextFrame check ignores further Insert presses until GetPause has consumed the
            // pending step, and the step also forces Pause to true.
            if (e.KeyData == Keys.Insert && !NextFrame)
            {
                NextFrame = true;
                Pause = true;
            }
        }

        private void KeyListenerKeyUp(object sender, KeyEventArgs e)
        {
            if (!Active)
                return;

            // KeyCode leaves the modifier bits out, so a key released while Shift or Ctrl is down
            // still clears its flag.
            if (e.KeyCode == Keys.U) ZIn = false;
            if (e.KeyCode == Keys.J) ZOut = false;
            if (e.KeyCode == Keys.H) Left = false;
            if (e.KeyCode == Keys.K) Right = false;
            if (e.KeyCode == Keys.Y) Up = false;
            if (e.KeyCode == Keys.I) Down = false;
            if (e.KeyCode == Keys.M) RollR = false;
            if (e.KeyCode == Keys.N) RollL = false;

            if (e.KeyCode == Keys.D7) ZoomOut = false;
            if (e.KeyCode == Keys.D8) ZoomIn = false;
        }

        public void CheckIfForeground(out bool foreground)
        {
            // The comparison is exact and case-sensitive, and a null title gives false.
            foreground = GetActiveWindowTitle() == "SSFIVAE";
        }

        public void Deactivate()
        {
            // Once the hook is disposed the handlers stop firing, and the flags keep their last
            // values.
            _keylistener.Dispose();
        }

        /// <summary>
        /// Example: after Insert, the first call returns pause=true and nextFrame=true and clears
        /// NextFrame; the next call returns nextFrame=false, while pause stays true until Pause is
        /// pressed.
        /// </summary>
        public void GetPause(out bool pause, out bool nextFrame)
        {
            pause = Pause;
            nextFrame = NextFrame;
            if (NextFrame)
            {
                Console.WriteLine("Next frame = {0}", NextFrame);
                NextFrame = false;
            }
        }

        public void GetSensitivity(out float keyboardSensitivity, out float mouseSensitivity)
        {
            keyboardSensitivity = KeyboardSensitivity;
            mouseSensitivity = MouseSensitivity;
        }

        public void GetCamMode(out uint cameraType)
        {
            cameraType = (uint)CameraType;
        }

        public void GetStaticCamSettings(out CameraInformationModel cameraInformationModel)
        {
            cameraInformationModel = CameraInformationModel;
        }

        public void GetFollowCamSettings(out CameraInformationModel cameraInformation,
            out bool camLockP1, out bool camLockP1Head, out bool camLockP2, out bool camLockP2Head, out bool camAngleLockP1,
            out bool camAngleLockP1Head, out bool camAngleLockP2, out bool camAngleLockP2Head, out bool camLockFreeMovement,
            out bool camLockFreeAngle)
        {
            cameraInformation = CameraInformationModel;
            camLockP1 = CamLockP1;
            camLockP1Head = CamLockP1Head;
            camLockP2 = CamLockP2;
            camLockP2Head = CamLockP2Head;
            camAngleLockP1 = CamAngleLockP1;
            camAngleLockP1Head = CamAngleLockP1Head;
            camAngleLockP2 = CamAngleLockP2;
            camAngleLockP2Head = CamAngleLockP2Head;
            camLockFreeMovement = CamLockFreeMovement;
            camLockFreeAngle = CamLockFreeAngle;
        }

        /// <summary>
        /// Outputs all false while the target window isn't in front, so keys typed elsewhere move
        /// nothing; the stored flags themselves are not cleared.
        /// </summary>
        public void GetKeyboardState(out bool up, out bool down, out bool left, out bool right, out bool rollR, out bool rollL, out bool zIn, out bool zOut, out bool zoomIn, out bool zoomOut)
        {
            bool foreground;
            CheckIfForeground(out foreground);
            if (!foreground)
            {
                up = false;
                down = false;
                left = false;
                right = false;
                rollR = false;
                rollL = false;
                zIn = false;
                zOut = false;
                zoomIn = false;
                zoomOut = false;
            }
            else
            {
                up = Up;
                down = Down;
                left = Left;
                right = Right;
                rollR = RollR;
                rollL = RollL;
                zIn = ZIn;
                zOut = ZOut;
                zoomIn = ZoomIn;
                zoomOut = ZoomOut;
            }
        }

        /// <summary>
        /// Lets the other process print to this process's console.
        /// </summary>
        public void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }
}
