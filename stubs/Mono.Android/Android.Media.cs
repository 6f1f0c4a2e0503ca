// Stand-in for Android.Provider.MediaStore, Android.Database.ICursor and Android.Graphics.Bitmap
// (Mono.Android): the media content URIs and columns, a one-row cursor, and a bitmap that holds an
// encoded image (one made from pixels is encoded as a PNG).
using System.Collections.Generic;
using System.IO;
using System.Linq;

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
    /// <summary>An image as its encoded bytes (PNG or JPEG); this stand-in does not re-encode.</summary>
    public class Bitmap : Java.Lang.Object
    {
        readonly byte[] encoded;
        internal Bitmap(byte[] encoded) { this.encoded = encoded; }

        public enum CompressFormat { Jpeg, Png, Webp }
        public enum Config { Argb8888 }

        /// <summary>A bitmap of the given ARGB pixels (row by row), kept encoded as a PNG.</summary>
        public static Bitmap CreateBitmap(int[] colors, int width, int height, Config config)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0); // no filter
                for (int x = 0; x < width; x++)
                {
                    int c = colors[y * width + x];
                    raw.Write(new[] { (byte)(c >> 16), (byte)(c >> 8), (byte)c, (byte)(c >> 24) }, 0, 4);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            header.Write(BigEndian(width), 0, 4); header.Write(BigEndian(height), 0, 4);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5); // 8 bits, RGBA
            Chunk(png, "IHDR", header.ToArray());
            var data = new MemoryStream();
            using (var z = new System.IO.Compression.ZLibStream(data, System.IO.Compression.CompressionLevel.Optimal, true)) raw.WriteTo(z);
            Chunk(png, "IDAT", data.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return new Bitmap(png.ToArray());
        }

        static byte[] BigEndian(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        static void Chunk(Stream png, string type, byte[] data)
        {
            var typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (var b in typed)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            png.Write(BigEndian(data.Length), 0, 4);
            png.Write(typed, 0, typed.Length);
            png.Write(BigEndian((int)~crc), 0, 4);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            stream.Write(encoded, 0, encoded.Length);
            return true;
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string pathName) => File.Exists(pathName) ? new Bitmap(File.ReadAllBytes(pathName)) : null;
    }
}
