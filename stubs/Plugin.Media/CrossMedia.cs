// Stand-in for Xam.Plugin.Media (CrossMedia.Current, MediaFile, StoreCameraMediaOptions, PickMediaOptions):
// the phone's camera and gallery. This machine has none until a test or driver hands them a picture
// (Camera: the bytes of the next photo; Gallery: the path of the picture the user picks). A photo taken is
// written as a file under {app data}/Pictures/{Directory}/{Name} and handed back as a MediaFile.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full, Custom, MaxWidthHeight }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CompressionQuality { get; set; } = 100;
    }

    public sealed class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public string AlbumPath => Path;
        public Stream GetStream() => File.OpenRead(Path);
        public void Dispose() { }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public class MediaDevice : IMedia
    {
        /* La camara: devuelve los bytes de la foto siguiente (null: el usuario cancela) */
        public Func<byte[]> Camera { get; set; }
        /* La galeria: devuelve la ruta de la imagen elegida (null: el usuario cancela) */
        public Func<string> Gallery { get; set; }

        public Task<bool> Initialize() => Task.FromResult(true);
        public bool IsCameraAvailable => Camera != null;
        public bool IsTakePhotoSupported => Camera != null;
        public bool IsPickPhotoSupported => Gallery != null;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var bytes = Camera?.Invoke();
            if (bytes == null) return Task.FromResult<MediaFile>(null);
            var folder = Path.Combine(FileSystem.AppDataDirectory, "Pictures", options?.Directory ?? "");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, string.IsNullOrEmpty(options?.Name) ? $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}.jpg" : options.Name);
            File.WriteAllBytes(path, bytes);
            return Task.FromResult(new MediaFile(path));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            var path = Gallery?.Invoke();
            return Task.FromResult(path == null ? null : new MediaFile(path));
        }
    }

    public static class CrossMedia
    {
        public static MediaDevice Current { get; } = new MediaDevice();
    }
}
