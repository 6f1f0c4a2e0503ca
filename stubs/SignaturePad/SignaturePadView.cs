// Stand-in for SignaturePad.Forms SignaturePadView: the pad the user signs on. A test or driver draws
// strokes (lists of points in pad coordinates) with Draw; IsBlank says whether anything was drawn and
// GetImageStreamAsync renders the strokes, in the stroke colour on the fill colour, as a PNG image.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat { Png, Jpeg }

    public class SignaturePadView : ContentView
    {
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);

        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public float StrokeWidth { get => (float)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
        public string CaptionText { get; set; }
        public double CaptionFontSize { get; set; }
        public string ClearText { get; set; }
        public Color ClearTextColor { get; set; }
        public double ClearFontSize { get; set; }
        public string PromptText { get; set; }

        readonly List<List<(float X, float Y)>> strokes = new List<List<(float X, float Y)>>();

        public bool IsBlank => strokes.All(s => s.Count == 0);

        public event EventHandler StrokeCompleted;
        public event EventHandler Cleared;

        public void Draw(params (float X, float Y)[] stroke)
        {
            strokes.Add(stroke.ToList());
            StrokeCompleted?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            strokes.Clear();
            Cleared?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The format argument is ignored: Jpeg also gives PNG bytes, where the library encodes the
        /// image in the format asked for.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, Color strokeColor, Color fillColor)
        {
            if (IsBlank) return Task.FromResult<Stream>(null);
            var points = strokes.SelectMany(s => s).ToList();
            float minX = points.Min(p => p.X), minY = points.Min(p => p.Y);
            int pad = (int)Math.Ceiling(StrokeWidth) + 1;
            int width = (int)Math.Ceiling(points.Max(p => p.X) - minX) + 2 * pad + 1;
            int height = (int)Math.Ceiling(points.Max(p => p.Y) - minY) + 2 * pad + 1;
            var pixels = new bool[width, height];
            foreach (var stroke in strokes)
                for (int i = 0; i < stroke.Count; i++)
                {
                    var a = stroke[i]; var b = stroke[Math.Min(i + 1, stroke.Count - 1)];
                    int steps = (int)Math.Ceiling(Math.Max(Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y))) + 1;
                    for (int t = 0; t <= steps; t++)
                    {
                        float x = a.X + (b.X - a.X) * t / steps - minX + pad, y = a.Y + (b.Y - a.Y) * t / steps - minY + pad;
                        for (int dx = -(int)(StrokeWidth / 2); dx <= StrokeWidth / 2; dx++)
                            for (int dy = -(int)(StrokeWidth / 2); dy <= StrokeWidth / 2; dy++)
                                pixels[(int)x + dx, (int)y + dy] = true;
                    }
                }
            return Task.FromResult<Stream>(new MemoryStream(Png(pixels, width, height, strokeColor, fillColor)));
        }

        static byte[] Png(bool[,] pixels, int width, int height, Color ink, Color paper)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    var c = pixels[x, y] ? ink : paper;
                    raw.Write(new[] { (byte)(c.R * 255), (byte)(c.G * 255), (byte)(c.B * 255), (byte)(c.A * 255) });
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new MemoryStream();
            header.Write(BigEndian(width)); header.Write(BigEndian(height)); header.Write(new byte[] { 8, 6, 0, 0, 0 });
            Chunk(png, "IHDR", header.ToArray());
            var compressed = new MemoryStream();
            using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true)) z.Write(raw.ToArray());
            Chunk(png, "IDAT", compressed.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static byte[] BigEndian(int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };

        static void Chunk(Stream png, string type, byte[] data)
        {
            var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            png.Write(BigEndian(data.Length)); png.Write(typeBytes); png.Write(data);
            uint crc = 0xFFFFFFFF;
            foreach (var b in typeBytes.Concat(data))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            png.Write(BigEndian((int)~crc));
        }
    }
}
