/*
 * Carries hit-box display settings to another process as a MarshalByRefObject whose lease never
 * expires. The parameterless constructor turns on every display, sets Speed to 1 and leaves Active
 * off; the other constructor takes each setting explicitly. GetEnabledFeatures packs the flags
 * into a bool array whose index positions the reader must match.
 */
using System;

namespace MelmeNo.Injector.Remotes
{
    [Serializable]
    public class HitBoxViewerInterface : MarshalByRefObject
    {
        public bool Active;
        public bool ChargeIndicators;
        public bool DebugData;
        public bool HurtBoxes;
        public bool PositionBoxes;
        public bool ProjectileBoxes;
        public bool ProximityBoxes;
        public bool PushBoxes;
        public double Speed;
        public bool StrikeBoxes;
        public bool ThrowBoxes;

        public void IsInstalled(int inClientPID)
        {
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void WriteLine(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Index order differs from field and constructor order: 0 HurtBoxes, 1 StrikeBoxes, 2
        /// ProjectileBoxes, 3 ThrowBoxes, 4 ProximityBoxes, 5 PushBoxes, 6 DebugData, 7 Active, 8
        /// ChargeIndicators, 9 PositionBoxes. Speed is left out, and a new array is built on each
        /// call.
        /// </summary>
        public void GetEnabledFeatures(out bool[] enabledStuff)
        {
            enabledStuff = new[]
            {
                HurtBoxes,
                StrikeBoxes,
                ProjectileBoxes,
                ThrowBoxes,
                ProximityBoxes,
                PushBoxes,
                DebugData,
                Active,
                ChargeIndicators,
                PositionBoxes
            };
        }

        /// <summary>
        /// Speed arrives as a uint and widens to the double field, so it can't be fractional or
        /// negative here.
        /// </summary>
        public HitBoxViewerInterface(bool hurtBoxes, bool strikeBoxes, bool projectileBoxes, bool throwBoxes,
            bool proximityBoxes,
            bool pushBoxes, bool debugData, bool chargeIndicators, bool positionBoxes, bool active, uint speed)
        {
            HurtBoxes = hurtBoxes;
            StrikeBoxes = strikeBoxes;
            ProjectileBoxes = projectileBoxes;
            ThrowBoxes = throwBoxes;
            ProximityBoxes = proximityBoxes;
            PushBoxes = pushBoxes;
            DebugData = debugData;
            ChargeIndicators = chargeIndicators;
            PositionBoxes = positionBoxes;
            Active = active;
            Speed = speed;
        }

        public HitBoxViewerInterface()
        {
            HurtBoxes = true;
            ProjectileBoxes = true;
            StrikeBoxes = true;
            ThrowBoxes = true;
            ProximityBoxes = true;
            PushBoxes = true;
            DebugData = true;
            ChargeIndicators = true;
            PositionBoxes = true;
            Speed = 1;
            Active = false;
        }
    }
}
