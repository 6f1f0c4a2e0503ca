// Stand-in for Android.Provider.MediaStore, Android.Database.ICursor and Android.Graphics.Bitmap
// (Mono.Android): the media content URIs and columns, a one-row cursor, and Bitmap, Canvas, Paint, Color
// (an image kept encoded; pixels, drawing and encoding by SkiaSharp).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SkiaSharp;

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class Images
        {
            public static class Media { public static readonly Android.Net.Uri ExternalContentUri = Android.Net.Uri.Parse("content://media/external/images/media"); }
            public static class ImageColumns { public const string Data = "_data"; }
        }

        public static class Audio
        {
            public static class Media { public static readonly Android.Net.Uri ExternalContentUri = Android.Net.Uri.Parse("content://media/external/audio/media"); }
            public static class AudioColumns { public const string Data = "_data"; }
        }

        public static class Video
        {
            public static class Media { public static readonly Android.Net.Uri ExternalContentUri = Android.Net.Uri.Parse("content://media/external/video/media"); }
            public static class VideoColumns { public const string Data = "_data"; }
        }
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        void Close();
    }

    /// <summary>A cursor over one row of named string columns.</summary>
    sealed class RowCursor : Java.Lang.Object, ICursor
    {
        readonly List<KeyValuePair<string, string>> row;
        bool closed;
        public RowCursor(IDictionary<string, string> columns) { row = columns.ToList(); }
        public bool MoveToFirst() => !closed && row.Count > 0;
        public int GetColumnIndex(string columnName) => row.FindIndex(c => c.Key == columnName);
        public string GetString(int columnIndex) => row[columnIndex].Value;
        public void Close() => closed = true;
    }
}

namespace Android.Graphics
{
    /// <summary>An image, kept encoded (PNG or JPEG) and drawn on with SkiaSharp; Compress writes it in the format asked.</summary>
    public class Bitmap : Java.Lang.Object
    {
        internal byte[] encoded;
        internal Bitmap(byte[] encoded) { this.encoded = encoded; }

        public enum CompressFormat { Jpeg, Png, Webp }
        public enum Config { Argb8888 }

        public int Width => Decode().Width;
        public int Height => Decode().Height;

        internal SKBitmap Decode() => SKBitmap.Decode(encoded) ?? throw new System.ArgumentException("Not an image");
        internal static byte[] Encode(SKBitmap bitmap, SKEncodedImageFormat format, int quality) => SKImage.FromBitmap(bitmap).Encode(format, quality).ToArray();

        /// <summary>A bitmap of the given ARGB pixels (row by row).</summary>
        public static Bitmap CreateBitmap(int[] colors, int width, int height, Config config)
        {
            var bitmap = new SKBitmap(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bitmap.SetPixel(x, y, (SKColor)(uint)colors[y * width + x]);
            return new Bitmap(Encode(bitmap, SKEncodedImageFormat.Png, 100));
        }

        /// <summary>
        /// Ignores both arguments and clones the encoded bytes; Android's copy converts to the
        /// given config and sets mutability from isMutable.
        /// </summary>
        public Bitmap Copy(Config config, bool isMutable) => new Bitmap((byte[])encoded.Clone());

        /// <summary>Frees the pixels; the bitmap can't be drawn or encoded after this.</summary>
        public void Recycle() => encoded = null;

        /// <summary>
        /// Never returns false: bytes that do not decode throw ArgumentException, whereas Android's
        /// compress reports failure by returning false.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var bytes = Encode(Decode(), format == CompressFormat.Png ? SKEncodedImageFormat.Png : format == CompressFormat.Webp ? SKEncodedImageFormat.Webp : SKEncodedImageFormat.Jpeg, quality);
            stream.Write(bytes, 0, bytes.Length);
            return true;
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// A missing file gives null as on Android, but an existing file that is not an image still
        /// gives a Bitmap that throws on first use; Android's decodeFile returns null for it.
        /// </summary>
        public static Bitmap DecodeFile(string pathName) => File.Exists(pathName) ? new Bitmap(File.ReadAllBytes(pathName)) : null;
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => new Bitmap(data.Skip(offset).Take(length).ToArray());
    }

    public struct Color
    {
        public Color(int argb) { ToArgb = argb; }
        public int ToArgb { get; }
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Yellow => new Color(unchecked((int)0xFFFFFF00));
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }
        public float TextSize { get; set; } = 12;
        public bool AntiAlias { get; set; }
    }

    /// <summary>Draws on a bitmap (each call draws and keeps the bitmap encoded).</summary>
    public class Canvas : Java.Lang.Object
    {
        readonly Bitmap bitmap;
        /// <summary>
        /// Accepts any bitmap; Android's Canvas constructor throws IllegalStateException for an
        /// immutable one, such as one from BitmapFactory.
        /// </summary>
        public Canvas(Bitmap bitmap) { this.bitmap = bitmap; }

        public void DrawText(string text, float x, float y, Paint paint)
        {
            var image = bitmap.Decode();
            using (var canvas = new SKCanvas(image))
            using (var font = new SKFont(SKTypeface.Default, paint.TextSize))
            using (var sk = new SKPaint { Color = (SKColor)(uint)paint.Color.ToArgb, IsAntialias = paint.AntiAlias })
                canvas.DrawText(text, x, y, font, sk);
            bitmap.encoded = Bitmap.Encode(image, SKEncodedImageFormat.Png, 100);
        }
    }
}
