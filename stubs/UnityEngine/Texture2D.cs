// Stand-in for the Unity engine: Texture2D keeps its pixels in memory (rows bottom-up, as Unity) and encodes them with StbImageWriteSharp.
using System;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

    public class Texture2D : Texture
    {
        private int w, h;
        private Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// Both format and mipmap are ignored, and pixels are always held as Color32.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            Resize(width, height);
        }

        public override int width => w;
        public override int height => h;

        public bool Resize(int width, int height)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture size can't be negative");
            w = width;
            h = height;
            pixels = new Color32[width * height];
            return true;
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Texture2D.SetPixels32: array size must be at least width*height");
            Array.Copy(colors, pixels, pixels.Length);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Texture2D.SetPixels: array size must be at least blockWidth*blockHeight");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    pixels[(y + j) * w + x + i] = colors[j * blockWidth + i];
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = pixels[(y + j) * w + x + i];
            return result;
        }

        /// <summary>
        /// Has an empty body, since pixels are read straight from the array and there is no
        /// graphics card to upload them to as in Unity.
        /// </summary>
        public void Apply() { }

        public void Apply(bool updateMipmaps) { }

        public byte[] EncodeToJPG(int quality) => Encode((writer, data, stream) => writer.WriteJpg(data, w, h, ColorComponents.RedGreenBlueAlpha, stream, Math.Clamp(quality, 1, 100)));

        public byte[] EncodeToPNG() => Encode((writer, data, stream) => writer.WritePng(data, w, h, ColorComponents.RedGreenBlueAlpha, stream));

        private byte[] Encode(Action<ImageWriter, byte[], Stream> write)
        {
            var data = new byte[w * h * 4];
            for (int row = 0; row < h; row++)
                for (int x = 0; x < w; x++)
                {
                    // Rows are stored bottom-up, so the last stored row goes first, since the
                    // image files start with the top row.
                    Color32 c = pixels[(h - 1 - row) * w + x];
                    int k = (row * w + x) * 4;
                    data[k] = c.r; data[k + 1] = c.g; data[k + 2] = c.b; data[k + 3] = c.a;
                }
            using var stream = new MemoryStream();
            write(new ImageWriter(), data, stream);
            return stream.ToArray();
        }

        private void CheckBlock(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > w || y + blockHeight > h)
                throw new ArgumentException($"Texture2D: block ({x},{y},{blockWidth},{blockHeight}) is outside the {w}x{h} texture");
        }
    }
}
