/*
 * Draws collision shapes through a Direct3D 9 device and reads box corners out of a raw byte copy
 * of game memory. Outlines are made of one two-vertex line list per edge, sent through DrawLine.
 * Filled shapes go as a single triangle fan. Every draw sets the device vertex format just before
 * its call, so it never depends on a format left by an earlier draw.
 */
using MelmeNo.HitBoxViewer.Models.Structs;
using SlimDX;
using SlimDX.Direct3D9;
using System;
using System.Drawing;

namespace MelmeNo.HitBoxViewer.Utilities
{
    internal static class HitBoxViewerDrawingUtilities
    {
        /// <summary>
        /// Field order must stay position then colour, because the Position | Diffuse format
        /// expects three floats followed by one packed ARGB int.
        /// </summary>
        private struct LineVertex
        {
            public Vector3 Position { get; set; }
            public int Color { get; set; }
        }

        // https://stackoverflow.com/questions/8030215/difference-between-directx-vertex-and-world-coordinates
        private static void DrawLine(Vector3 a, Vector3 b, Color color, Device device)
        {
            var points = new[]
            {
                new LineVertex() { Position = new Vector3(a.X, a.Y, a.Z), Color = color.ToArgb() },
                new LineVertex() { Position = new Vector3(b.X, b.Y, b.Z), Color = color.ToArgb() }
            };

            device.VertexFormat = VertexFormat.Diffuse | VertexFormat.Position;
            // Primitive count is vertices / 2, so two vertices give exactly one line segment.
            device.DrawUserPrimitives(PrimitiveType.LineList, 0, points.Length / 2, points);
        }

        internal static void DrawSquareAroundPoint(Vector3 point, float size, Color color, Device device)
        {
            // Draws an axis-aligned square of side size, centred on point, at point's Z. For point
            // (10,10) and size 4 the corners go (8,8), (8,12), (12,12), (12,8) and back to (8,8).
            DrawLine(new Vector3(point.X - size / 2, point.Y - size / 2, point.Z), new Vector3(point.X - size / 2, point.Y + size / 2, point.Z), color, device);
            DrawLine(new Vector3(point.X - size / 2, point.Y + size / 2, point.Z), new Vector3(point.X + size / 2, point.Y + size / 2, point.Z), color, device);
            DrawLine(new Vector3(point.X + size / 2, point.Y + size / 2, point.Z), new Vector3(point.X + size / 2, point.Y - size / 2, point.Z), color, device);
            DrawLine(new Vector3(point.X + size / 2, point.Y - size / 2, point.Z), new Vector3(point.X - size / 2, point.Y - size / 2, point.Z), color, device);
        }

        internal static void DrawBox(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color color, Device device)
        {
            var points = new[]
            {
                new LineVertex() { Position = new Vector3(a.X, a.Y, a.Z), Color = color.ToArgb() },
                new LineVertex() { Position = new Vector3(b.X, b.Y, b.Z), Color = color.ToArgb() },

                new LineVertex() { Position = new Vector3(c.X, c.Y, c.Z), Color = color.ToArgb() },
                new LineVertex() { Position = new Vector3(d.X, d.Y, d.Z), Color = color.ToArgb() },
            };

            device.VertexFormat = VertexFormat.Diffuse | VertexFormat.Position;
            // A fan of four vertices gives 4 / 2 = 2 triangles, (a,b,c) and (a,c,d). These fill
            // the box only when the corners are passed in order around its edge.
            device.DrawUserPrimitives(PrimitiveType.TriangleFan, 0, points.Length / 2, points);
        }

        internal static void DrawTriangle(Vector3 a, Vector3 b, Vector3 c, Color color, Device device)
        {
            DrawLine(a, b, color, device);
            DrawLine(b, c, color, device);
            DrawLine(c, a, color, device);
        }

        internal static void DrawFilledTriangle(Vector3 a, Vector3 b, Vector3 c, Color color, Device device)
        {
            var points = new[]
            {
                new LineVertex() { Position = new Vector3(a.X, a.Y, a.Z), Color = color.ToArgb() },
                new LineVertex() { Position = new Vector3(b.X, b.Y, b.Z), Color = color.ToArgb() },
                new LineVertex() { Position = new Vector3(c.X, c.Y, c.Z), Color = color.ToArgb() }
            };

            device.VertexFormat = VertexFormat.Diffuse | VertexFormat.Position;
            // Integer division gives 3 / 2 = 1, which is exactly one triangle for three fan
            // vertices.
            device.DrawUserPrimitives(PrimitiveType.TriangleFan, 0, points.Length / 2, points);
        }

        /// <summary>
        /// Outline only, four separate line draws, with the d-to-a edge closing the shape.
        /// </summary>
        internal static void DrawQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color color, Device device)
        {
            DrawLine(a, b, color, device);
            DrawLine(b, c, color, device);
            DrawLine(c, d, color, device);
            DrawLine(d, a, color, device);
        }

        /// <summary>
        /// Uses the same corner layout as a box, so it returns exactly what GetBoxFromArray
        /// returns.
        /// </summary>
        internal static BoxPoints GetQuadFromArray(byte[] array, uint startindex)
        {
            return GetBoxFromArray(array, startindex);
        }

        internal static BoxPoints GetBoxFromArrayOnHit(byte[] array, uint startindex)
        {
            // Reads the byte 0xAC (172) past startindex, so the array must reach that far. Any
            // value other than 2 returns a default BoxPoints, with all four corners at the origin.
            if (array[startindex + 0xAC] != 0x2) // My own check for on hit.
                return new BoxPoints();
            return GetBoxFromArray(array, startindex);
        }

        /// <summary>
        /// Corners lie 16 bytes apart, each as three 4-byte floats (X, Y, Z), and the fourth slot
        /// is skipped. For startindex 80, A comes from bytes 80..91, B from 96..107, C from
        /// 112..123 and D from 128..139. The array must hold at least startindex + 60 bytes, and
        /// floats are decoded in the machine's byte order.
        /// </summary>
        internal static BoxPoints GetBoxFromArray(byte[] array, uint startindex)
        {
            return new BoxPoints
            {
                A = new Vector3(
                    BitConverter.ToSingle(array, (int)startindex),
                    BitConverter.ToSingle(array, (int)startindex + 4),
                    BitConverter.ToSingle(array, (int)startindex + 8)
                ),
                B = new Vector3(
                    BitConverter.ToSingle(array, (int)startindex + 16),
                    BitConverter.ToSingle(array, (int)startindex + 20),
                    BitConverter.ToSingle(array, (int)startindex + 24)
                ),
                C = new Vector3(
                    BitConverter.ToSingle(array, (int)startindex + 32),
                    BitConverter.ToSingle(array, (int)startindex + 36),
                    BitConverter.ToSingle(array, (int)startindex + 40)
                ),
                D = new Vector3(
                    BitConverter.ToSingle(array, (int)startindex + 48),
                    BitConverter.ToSingle(array, (int)startindex + 52),
                    BitConverter.ToSingle(array, (int)startindex + 56)
                )
            };
        }
    }
}
