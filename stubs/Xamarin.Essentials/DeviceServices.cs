// Stand-in for Xamarin.Essentials VersionTracking, Permissions, Launcher, DeviceInfo, DeviceDisplay, Geolocation and
// FilePicker (the members the SmartCheck app calls).
// Permissions are granted; Launcher records what it was asked to open; the display is a portrait phone;
// Geolocation has no position on this machine; FilePicker answers through a handler a test or driver sets
// (none: the user cancelled).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        /// <summary>
        /// Read from the entry assembly's version, or this assembly's, not from the installed app
        /// package as the library does.
        /// </summary>
        public static string CurrentVersion => (Assembly.GetEntryAssembly() ?? typeof(VersionTracking).Assembly).GetName().Version?.ToString(3) ?? "1.0.0";

        public static string PreviousVersion => Preferences.Get("VersionTracking.Previous", null);

        /* Guarda la version anterior la primera vez que se ejecuta una version nueva */
        public static void Track()
        {
            var last = Preferences.Get("VersionTracking.Current", null);
            if (last != CurrentVersion)
            {
                if (last != null) Preferences.Set("VersionTracking.Previous", last);
                Preferences.Set("VersionTracking.Current", CurrentVersion);
            }
        }
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            /// <summary>
            /// Every check and request gives Granted at once, with no prompt; the library asks the
            /// user and can give Denied.
            /// </summary>
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
        }

        public class Camera : BasePermission { }
        public class StorageRead : BasePermission { }
        public class StorageWrite : BasePermission { }
        public class Media : BasePermission { }
        public class LocationWhenInUse : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().CheckStatusAsync();
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().RequestAsync();
    }

    public abstract class FileBase
    {
        protected FileBase(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath) : base(fullPath) { }
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath) : base(fullPath) { }
    }

    public class OpenFileRequest
    {
        public OpenFileRequest() { }
        public OpenFileRequest(string title, FileBase file) { Title = title; File = new ReadOnlyFile(file.FullPath); }
        public string Title { get; set; }
        public ReadOnlyFile File { get; set; }
    }

    public static class ExperimentalFeatures
    {
        public static void Enable(params string[] featureNames) { }
    }

    public static class DeviceInfo
    {
        /* Este equipo hace de telefono Android */
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public static class Launcher
    {
        /* Ficheros que la app ha pedido abrir */
        public static List<string> Opened { get; } = new List<string>();

        /// <summary>
        /// Nothing is opened: the path is only recorded and the result says whether the file
        /// exists, where the library hands the file to another app.
        /// </summary>
        public static Task<bool> OpenAsync(OpenFileRequest request)
        {
            lock (Opened) Opened.Add(request.File.FullPath);
            return Task.FromResult(System.IO.File.Exists(request.File.FullPath));
        }
    }

    public enum DisplayOrientation { Unknown, Portrait, Landscape }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(DisplayOrientation orientation) { Orientation = orientation; }
        public DisplayOrientation Orientation { get; }
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfoChangedEventArgs(DisplayInfo displayInfo) { DisplayInfo = displayInfo; }
        public DisplayInfo DisplayInfo { get; }
    }

    public static class DeviceDisplay
    {
        static DisplayInfo info = new DisplayInfo(DisplayOrientation.Portrait);

        public static DisplayInfo MainDisplayInfo
        {
            get => info;
            // Unlike the library, where MainDisplayInfo is read-only, this setter lets a test or
            // driver change the display, and it raises MainDisplayInfoChanged even when the value
            // is the same.
            set { info = value; MainDisplayInfoChanged?.Invoke(null, new DisplayInfoChangedEventArgs(value)); }
        }

        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
    }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { DesiredAccuracy = accuracy; Timeout = timeout; }
        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
        public bool RequestFullAccuracy { get; set; }
    }

    public class Location
    {
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        /* Posicion actual del equipo (null: sin posicion) */
        public static Location Current { get; set; }

        /// <summary>
        /// The request and cancelToken are ignored and Current is returned as it is, null unless
        /// set, where the library asks the device's location service.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Current);
    }

    public class DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) { this.name = name; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public bool Equals(DevicePlatform other) => other?.name == name;
        public override bool Equals(object obj) => Equals(obj as DevicePlatform);
        public override int GetHashCode() => name.GetHashCode();
        public override string ToString() => name;
    }

    public class FilePickerFileType
    {
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes) { FileTypes = fileTypes; }
        public IDictionary<DevicePlatform, IEnumerable<string>> FileTypes { get; }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }
        public FilePickerFileType FileTypes { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath) { FullPath = fullPath; FileName = Path.GetFileName(fullPath); }
        public string FullPath { get; }
        public string FileName { get; set; }
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class FilePicker
    {
        /* El usuario que elige el fichero (sin handler: cancela) */
        public static Func<PickOptions, string> Handler { get; set; }

        public static Task<FileResult> PickAsync(PickOptions options = null)
        {
            var path = Handler?.Invoke(options);
            return Task.FromResult(path == null ? null : new FileResult(path));
        }
    }
}
