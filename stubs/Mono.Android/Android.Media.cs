// Stand-in for Android.Provider.MediaStore, Android.Database.ICursor and Android.Graphics.Bitmap
// (Mono.Android): the media content URIs and columns, a one-row cursor, and a bitmap that holds an
// encoded image.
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
