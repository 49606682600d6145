/*
 * Part of the SlimDX stand-in for SlimDX.Direct3D9: Sprite, Font (D3DX text) and Texture
 * (BaseTexture) of the plain renderer. Texture.FromFile loads the image file and takes its size from
 * the PNG header; a sprite draw prints the texture, position, colour and transform; a string drawn
 * through a font prints its text, position and colour. Both also go to Drawing.Drawn.
 */
using System;
using System.Drawing;
using System.IO;

namespace SlimDX.Direct3D9
{
    /// <summary>
    /// D3DXSPRITE flags.
    /// </summary>
    [Flags]
    public enum SpriteFlags
    {
        None = 0,
        AlphaBlend = 0x10
    }

    /// <summary>
    /// A texture of any kind.
    /// </summary>
    public abstract class BaseTexture : IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A 2D texture.
    /// </summary>
    public class Texture : BaseTexture
    {
        private Texture(string fileName, int width, int height)
        {
            FileName = fileName;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Stand-in only: the file the texture was loaded from.
        /// </summary>
        public string FileName { get; }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// Loads a PNG file. Backslashes are path separators, as on Windows.
        /// </summary>
        public static Texture FromFile(Device device, string fileName)
        {
            var bytes = File.ReadAllBytes(fileName.Replace('\\', Path.DirectorySeparatorChar));
            // The IHDR chunk follows the 8-byte signature: width and height, big-endian, at 16 and 20.
            if (bytes.Length < 24 || bytes[1] != 'P' || bytes[2] != 'N' || bytes[3] != 'G')
                throw new InvalidDataException("Direct3D9: not a PNG file: " + fileName);
            var width = bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19];
            var height = bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23];
            Console.WriteLine($"Direct3D9: texture {Path.GetFileName(fileName.Replace('\\', '/'))} {width}x{height} loaded");
            return new Texture(fileName, width, height);
        }
    }

    /// <summary>
    /// Draws textures and text in screen space.
    /// </summary>
    public class Sprite : IDisposable
    {
        public Sprite(Device device)
        {
        }

        /// <summary>
        /// Applied to what the sprite draws.
        /// </summary>
        public Matrix Transform { get; set; }

        public void Begin(SpriteFlags flags)
        {
        }

        /// <summary>
        /// Draws the texture with its centre at centre, placed at position.
        /// </summary>
        public void Draw(Texture texture, Vector3 centre, Vector3 position, Color color)
        {
            Drawing.Record(new Drawing.Draw
            {
                Call = "Sprite.Draw",
                Text = $"{Path.GetFileName(texture.FileName.Replace('\\', '/'))} {texture.Width}x{texture.Height} centre ({centre.X}, {centre.Y}) scaled ({Transform.M11}, {Transform.M22})",
                Position = new Point((int)position.X, (int)position.Y),
                Color = color
            });
        }

        public void End()
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A D3DX font made from a GDI font.
    /// </summary>
    public class Font : IDisposable
    {
        private readonly System.Drawing.Font _font;

        public Font(Device device, System.Drawing.Font font)
        {
            _font = font;
        }

        /// <summary>
        /// Draws text with its top left corner at (x, y); returns the height of the text in pixels.
        /// </summary>
        public int DrawString(Sprite sprite, string text, int x, int y, Color color)
        {
            Drawing.Record(new Drawing.Draw { Call = nameof(DrawString), Text = text, Position = new Point(x, y), Color = color });
            return _font.Height * text.Split('\n').Length;
        }

        public void Dispose()
        {
        }
    }
}
