// Stand-in for the Java.* part of Mono.Android: Java.Lang.Object (the base of every Android object,
// disposable), Java.Lang.JavaSystem.Exit, Java.IO.File (a path) and Java.Util.Locale.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
    }

    public static class JavaSystem
    {
        /// <summary>Ends the process, as java.lang.System.exit does.</summary>
        public static void Exit(int status) => Environment.Exit(status);
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public string AbsolutePath { get; }
        public string Path => AbsolutePath;
        public override string ToString() => AbsolutePath;
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        static Locale current = new Locale(System.Globalization.CultureInfo.CurrentCulture.Name.Replace('-', '_'));

        /// <summary>A language tag such as "es", "es_ES" or "es-ES".</summary>
        public Locale(string language)
        {
            var parts = (language ?? "").Replace('-', '_').Split('_');
            Language = parts[0].ToLowerInvariant();
            Country = parts.Length > 1 ? parts[1].ToUpperInvariant() : "";
        }

        public string Language { get; }
        public string Country { get; }

        public static Locale Default
        {
            get => current;
            set => current = value ?? throw new ArgumentNullException(nameof(value));
        }

        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
    }
}
