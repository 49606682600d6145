/*
 * Plain data records for boxes, triangles and player statistics, carried from memory reading to
 * drawing.
 */
using System.Drawing;
using SlimDX;

namespace MelmeNo.HitBoxViewer.Models.Structs
{
    internal struct BoxData
    {
        internal BoxPoints BoxPoints;
        internal Color Color;
        internal bool Fill;
        /// <summary>
        /// A uint, so it can hold a PriorityEnumerator value directly.
        /// </summary>
        internal uint Priority;
    }

    /// <summary>
    /// Filled by GetBoxFromArray; the default value has all four corners at the origin.
    /// </summary>
    internal struct BoxPoints
    {
        public Vector3 A;
        public Vector3 B;
        public Vector3 C;
        public Vector3 D;
    }

    internal struct PlayerInformation
    {
        /// <summary>
        /// Every statistic is held as text.
        /// </summary>
        internal string CharacterName;
        internal string Ex;
        internal string Health;
        internal string InterruptFrame;
        internal string PosX;
        internal string PosY;
        internal string ScriptFrameNumber;
        internal string ScriptNumber;
        internal string Stun;
        internal string Ultra;
    }

    internal struct TriangleData
    {
        internal Color Color;
        internal bool Fill;
        internal TrianglePoints TrianglePoints;
    }

    internal struct TrianglePoints
    {
        public Vector3 A;
        public Vector3 B;
        public Vector3 C;
    }
}
