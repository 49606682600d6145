/*
 * Part of the SlimDX stand-in for SlimDX's Matrix: the projection and scaling builders that the hit
 * box viewer's drawing uses, handed on to SharpDX.Mathematics.
 */
namespace SlimDX
{
    public partial struct Matrix
    {
        /// <summary>
        /// Left-handed perspective projection of a view volume width x height at the near plane.
        /// </summary>
        public static Matrix PerspectiveLH(float width, float height, float znear, float zfar)
        {
            return From(SharpDX.Matrix.PerspectiveLH(width, height, znear, zfar));
        }

        /// <summary>
        /// Scales by x, y and z along the axes.
        /// </summary>
        public static Matrix Scaling(float x, float y, float z) => From(SharpDX.Matrix.Scaling(x, y, z));
    }
}
