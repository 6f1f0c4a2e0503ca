/*
 * Handles app files on Android, all kept under the app-specific external files directory, with
 * saved pictures and QR codes in its Pictures subfolder. ViewFile sends web URLs to the external
 * browser and anything else to the system launcher. GenerateQR renders a code to a PNG there and
 * returns its path.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using SmartCheck.Droid.Services;
using SmartCheck.Services.Files;
using Xamarin.Essentials;
using ZXing;
using ZXing.Common;

[assembly: Xamarin.Forms.Dependency(typeof(AndroidFileManager))]
namespace SmartCheck.Droid.Services
{
    /* Ficheros de la app en Android: almacenamiento externo de la app, galeria (Pictures), visor y QR */
    public class AndroidFileManager : IFileManager
    {
        public string GetExternalStorage()
        {
            // A null type gives the root of the app's external files directory rather than a typed
            // subfolder.
            return Android.App.Application.Context.GetExternalFilesDir((string)null).AbsolutePath;
        }

        string PicturesFolder => Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures).AbsolutePath;

        public void ViewFile(string filename)
        {
            if (filename.StartsWith("http://") || filename.StartsWith("https://"))
                Browser.OpenAsync(filename, BrowserLaunchMode.External);
            else
                Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(filename.Replace("file://", "")) });
        }

        public void SaveToGallery(string name, byte[] bytes)
        {
            File.WriteAllBytes(System.IO.Path.Combine(PicturesFolder, name), bytes);
        }

        public Task<string> GenerateQR(string name, string code)
        {
            try
            {
                var writer = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 400, Height = 400, Margin = 1 } };
                var pixels = writer.Write(code);
                var colors = new int[pixels.Width * pixels.Height];
                // The writer yields four bytes per pixel, so each int in colors takes exactly one
                // pixel.
                Buffer.BlockCopy(pixels.Pixels, 0, colors, 0, pixels.Pixels.Length); /* BGRA = ARGB en little endian */
                var path = System.IO.Path.Combine(PicturesFolder, name);
                using (var stream = File.Create(path))
                {
                    Bitmap.CreateBitmap(colors, pixels.Width, pixels.Height, Bitmap.Config.Argb8888).Compress(Bitmap.CompressFormat.Png, 100, stream);
                }
                return Task.FromResult(path);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error generando QR: " + ex.Message);
                // Any failure is written to the console and returned as an empty path rather than
                // a faulted task.
                return Task.FromResult("");
            }
        }
    }
}
