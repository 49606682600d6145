/*
 * Holds a camera's position, target point, roll and zoom as eight floats, and stores and restores
 * them by hand through the .NET ISerializable pattern. GetObjectData writes each field under a
 * string key, and the protected constructor reads the same keys back. Adding, renaming or removing
 * a field means changing both places. If a stream lacks a key, GetSingle throws
 * SerializationException.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace MelmeNo.Remote
{
    [Serializable]
    public class CameraInformationModel : ISerializable
    {
        public float PositionX;
        public float PositionY;
        public float PositionZ;
        public float Roll;
        public float TargetX;
        public float TargetY;
        public float TargetZ;
        public float Zoom;

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {

            info.AddValue("PositionX", PositionX);
            info.AddValue("PositionY", PositionY);
            info.AddValue("PositionZ", PositionZ);
            info.AddValue("TargetX", TargetX);
            info.AddValue("TargetY", TargetY);
            info.AddValue("TargetZ", TargetZ);
            info.AddValue("Roll", Roll);
            info.AddValue("Zoom", Zoom);
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        protected CameraInformationModel(SerializationInfo info, StreamingContext context)
        {       
            // Values are looked up by key, not by position, so the read order here does not need
            // to match the write order in GetObjectData.
            PositionX = info.GetSingle("PositionX");
            PositionY = info.GetSingle("PositionY");
            PositionZ = info.GetSingle("PositionZ");
            TargetX = info.GetSingle("TargetX");
            TargetY = info.GetSingle("TargetY");
            TargetZ = info.GetSingle("TargetZ");
            Roll = info.GetSingle("Roll");
            Zoom = info.GetSingle("Zoom");
        }

        /// <summary>
        /// Declaring the serialization constructor removes the implicit parameterless one, so this
        /// constructor is what lets other code create an empty model and fill in its fields.
        /// </summary>
        public CameraInformationModel()
        {
        }
    }
}
