/*
 * Stand-in for SlimDX's Matrix: a row-major 4x4 float matrix (M11 ... M44, row vectors as in
 * Direct3D); the builders and the product the callers use are handed on to SharpDX.Mathematics.
 * Partial, so that further members can live in files of their own.
 */
using System.Runtime.InteropServices;

namespace SlimDX
{
    /// <summary>
    /// A 4x4 matrix.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public partial struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        /// <summary>
        /// Left-handed view matrix looking from eye at target.
        /// </summary>
        public static Matrix LookAtLH(Vector3 eye, Vector3 target, Vector3 up)
        {
            return From(SharpDX.Matrix.LookAtLH(eye.ToSharpDX(), target.ToSharpDX(), up.ToSharpDX()));
        }

        /// <summary>
        /// Rotation about the X axis by angle radians.
        /// </summary>
        public static Matrix RotationX(float angle) => From(SharpDX.Matrix.RotationX(angle));

        /// <summary>
        /// Rotation about the Y axis by angle radians.
        /// </summary>
        public static Matrix RotationY(float angle) => From(SharpDX.Matrix.RotationY(angle));

        public static Matrix operator *(Matrix left, Matrix right) => From(left.ToSharpDX() * right.ToSharpDX());

        /// <summary>
        /// The same matrix as SharpDX's.
        /// </summary>
        internal SharpDX.Matrix ToSharpDX()
        {
            return new SharpDX.Matrix(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        }

        /// <summary>
        /// The same matrix from SharpDX's.
        /// </summary>
        internal static Matrix From(SharpDX.Matrix m)
        {
            return new Matrix
            {
                M11 = m.M11, M12 = m.M12, M13 = m.M13, M14 = m.M14,
                M21 = m.M21, M22 = m.M22, M23 = m.M23, M24 = m.M24,
                M31 = m.M31, M32 = m.M32, M33 = m.M33, M34 = m.M34,
                M41 = m.M41, M42 = m.M42, M43 = m.M43, M44 = m.M44
            };
        }
    }
}
