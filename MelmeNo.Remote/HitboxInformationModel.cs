/*
 * Holds nine boolean flags and one double named Speed, and serializes them by hand through
 * ISerializable. GetObjectData writes every field under a key equal to its name, and the protected
 * constructor reads each key back with GetBoolean or GetDouble. The two methods must list the same
 * keys. If a stream was written without one of them, for example one from before a new flag was
 * added, the constructor throws SerializationException instead of defaulting the value.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace MelmeNo.Remote
{
    [Serializable]
    public class HitboxInformationModel : ISerializable
    {
        public bool ChargeIndicators;
        public bool DebugData;
        public bool HurtBoxes;
        public bool PositionBoxes;
        public bool ProjectileBoxes;
        public bool ProximityBoxes;
        public bool PushBoxes;
        /// <summary>
        /// Speed is the only non-boolean field, so it is written as a double and read back with
        /// GetDouble instead of GetBoolean.
        /// </summary>
        public double Speed;
        public bool StrikeBoxes;
        public bool ThrowBoxes;

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {

            info.AddValue("HurtBoxes", HurtBoxes);
            info.AddValue("StrikeBoxes", StrikeBoxes);
            info.AddValue("ProjectileBoxes", ProjectileBoxes);
            info.AddValue("ProximityBoxes", ProximityBoxes);
            info.AddValue("PushBoxes", PushBoxes);
            info.AddValue("ThrowBoxes", ThrowBoxes);
            info.AddValue("ChargeIndicators", ChargeIndicators);
            info.AddValue("PositionBoxes", PositionBoxes);
            info.AddValue("DebugData", DebugData);
            info.AddValue("Speed", Speed);
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        protected HitboxInformationModel(SerializationInfo info, StreamingContext context)
        {
            // Values are looked up by name, so this read order only needs to cover the same keys
            // as GetObjectData, not follow its order.
            HurtBoxes = info.GetBoolean("HurtBoxes");
            StrikeBoxes = info.GetBoolean("StrikeBoxes");
            ProjectileBoxes = info.GetBoolean("ProjectileBoxes");
            ProximityBoxes = info.GetBoolean("ProximityBoxes");
            PushBoxes = info.GetBoolean("PushBoxes");
            ThrowBoxes = info.GetBoolean("ThrowBoxes");
            ChargeIndicators = info.GetBoolean("ChargeIndicators");
            PositionBoxes = info.GetBoolean("PositionBoxes");
            DebugData = info.GetBoolean("DebugData");
            Speed = info.GetDouble("Speed");
        }

        /// <summary>
        /// A parameterless constructor is needed here because declaring the serialization
        /// constructor removes the implicit default one.
        /// </summary>
        public HitboxInformationModel()
        {
        }
    }
}
