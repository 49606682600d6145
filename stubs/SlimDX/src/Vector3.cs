/*
 * Stand-in for SlimDX's Vector3: three floats (X, Y, Z) in that order, the arithmetic the callers use,
 * and TransformCoordinate handed on to SharpDX.Mathematics.
 */
using System.Runtime.InteropServices;

namespace SlimDX
{
    /// <summary>
    /// A 3D vector.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public partial struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 operator +(Vector3 left, Vector3 right) => From(left.ToSharpDX() + right.ToSharpDX());

        public static Vector3 operator -(Vector3 left, Vector3 right) => From(left.ToSharpDX() - right.ToSharpDX());

        public static Vector3 operator *(Vector3 vector, float scale) => From(vector.ToSharpDX() * scale);

        public static Vector3 operator *(float scale, Vector3 vector) => From(scale * vector.ToSharpDX());

        /// <summary>
        /// Transforms the point by the matrix, dividing by the resulting w.
        /// </summary>
        public static Vector3 TransformCoordinate(Vector3 coordinate, Matrix transformation)
        {
            return From(SharpDX.Vector3.TransformCoordinate(coordinate.ToSharpDX(), transformation.ToSharpDX()));
        }

        public override string ToString() => $"X:{X} Y:{Y} Z:{Z}";

        /// <summary>
        /// The same vector as SharpDX's.
        /// </summary>
        internal SharpDX.Vector3 ToSharpDX() => new SharpDX.Vector3(X, Y, Z);

        /// <summary>
        /// The same vector from SharpDX's.
        /// </summary>
        internal static Vector3 From(SharpDX.Vector3 vector) => new Vector3(vector.X, vector.Y, vector.Z);
    }
}
