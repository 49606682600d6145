/*
 * Part of the SlimDX stand-in for SlimDX.Direct3D9: the drawing members of the plain device (render
 * states, transforms, vertex format, user primitives) and the enums they take. Nothing is
 * rasterised: each primitive draw reads its vertices out of the caller's array by the vertex format,
 * as Direct3D would, and prints the primitive, its vertices and their colours. Every draw of the
 * stand-in also goes to Drawing.Drawn (stand-in only), so a test sees what would appear without
 * reading standard output.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace SlimDX.Direct3D9
{
    public partial class Device
    {
        /// <summary>
        /// The layout of the vertices that DrawUserPrimitives is given.
        /// </summary>
        public VertexFormat VertexFormat { get; set; }

        public void SetRenderState(RenderState state, bool value)
        {
            Console.WriteLine($"Direct3D9: SetRenderState {state} = {value}");
        }

        public void SetRenderState(RenderState state, Cull value)
        {
            Console.WriteLine($"Direct3D9: SetRenderState {state} = {value}");
        }

        public void SetTransform(TransformState state, Matrix value)
        {
            Console.WriteLine($"Direct3D9: SetTransform {state} = [{value.M11} {value.M12} {value.M13} {value.M14}; {value.M21} {value.M22} {value.M23} {value.M24}; {value.M31} {value.M32} {value.M33} {value.M34}; {value.M41} {value.M42} {value.M43} {value.M44}]");
        }

        /// <summary>
        /// Draws primitiveCount primitives from data, starting at vertex startVertex: two vertices
        /// per line of a line list, and primitiveCount + 2 for a triangle fan.
        /// </summary>
        public Result DrawUserPrimitives<T>(PrimitiveType primitiveType, int startVertex, int primitiveCount, T[] data) where T : struct
        {
            var count = primitiveType == PrimitiveType.LineList ? primitiveCount * 2 : primitiveCount + 2;
            var stride = Marshal.SizeOf(typeof(T));
            var vertices = new Vector3[count];
            var colors = new Color[count];

            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                for (var i = 0; i < count; i++)
                {
                    // Position (three floats) comes first, then the packed ARGB diffuse colour.
                    var vertex = Marshal.UnsafeAddrOfPinnedArrayElement(data, startVertex + i);
                    var offset = 0;
                    if ((VertexFormat & VertexFormat.Position) != 0)
                    {
                        vertices[i] = Marshal.PtrToStructure<Vector3>(vertex);
                        offset += 12;
                    }
                    if ((VertexFormat & VertexFormat.Diffuse) != 0 && offset + 4 <= stride)
                        colors[i] = Color.FromArgb(Marshal.ReadInt32(vertex + offset));
                }
            }
            finally
            {
                handle.Free();
            }

            Drawing.Record(new Drawing.Draw { Call = nameof(DrawUserPrimitives), Primitive = primitiveType, Vertices = vertices, Colors = colors });
            return new Result(0);
        }
    }

    /// <summary>
    /// Stand-in only: where the plain renderer sends every draw it is asked for.
    /// </summary>
    public static class Drawing
    {
        /// <summary>
        /// One draw: a primitive with its vertices and their colours, a string with its position and
        /// colour, or a sprite's texture (its file in Text) with its position and colour.
        /// </summary>
        public class Draw
        {
            public string Call;
            public PrimitiveType Primitive;
            public Vector3[] Vertices;
            public Color[] Colors;
            public string Text;
            public Point Position;
            public Color Color;

            public override string ToString()
            {
                return Vertices != null
                    ? $"Direct3D9: {Call} {Primitive} {string.Join(", ", Vertices.Select((v, i) => $"({v.X}, {v.Y}, {v.Z}) #{Colors[i].ToArgb():X8}"))}"
                    : $"Direct3D9: {Call} at ({Position.X}, {Position.Y}) #{Color.ToArgb():X8}: {Text}";
            }
        }

        /// <summary>
        /// Raised with every draw after it is printed, on the drawing thread.
        /// </summary>
        public static event Action<Draw> Drawn;

        internal static void Record(Draw draw)
        {
            Console.WriteLine(draw);
            Drawn?.Invoke(draw);
        }
    }

    /// <summary>
    /// D3DRENDERSTATETYPE.
    /// </summary>
    public enum RenderState
    {
        CullMode = 22,
        AlphaBlendEnable = 27,
        Lighting = 137
    }

    /// <summary>
    /// D3DCULL.
    /// </summary>
    public enum Cull
    {
        None = 1,
        Clockwise = 2,
        Counterclockwise = 3
    }

    /// <summary>
    /// D3DTRANSFORMSTATETYPE.
    /// </summary>
    public enum TransformState
    {
        View = 2,
        Projection = 3
    }

    /// <summary>
    /// D3DFVF flags.
    /// </summary>
    [Flags]
    public enum VertexFormat
    {
        None = 0,
        Position = 0x002,
        Diffuse = 0x040
    }

    /// <summary>
    /// D3DPRIMITIVETYPE.
    /// </summary>
    public enum PrimitiveType
    {
        LineList = 2,
        TriangleFan = 6
    }
}
