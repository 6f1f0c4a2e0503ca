/*
 * Resolves file names against the app-specific external files directory and reads text either from
 * those files or from bundled assets. ReadAsString keeps retrying after IO errors, waiting 100 ms
 * between attempts, until it has read the whole file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using weldeLix.Services.FileStorage;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(weldeLix.Droid.Services.FileStorage.AndroidFileManager))]
namespace weldeLix.Droid.Services.FileStorage
{
    public class AndroidFileManager : IFileManager
    {
        private Context _context = Android.App.Application.Context;

        public string GetPlatformDefaultPassphrase()
        {
            // The app's package name serves as the default passphrase.
            return Android.App.Application.Context.ApplicationInfo.PackageName;
        }

        public string GetPlatformFilePath(string filename)
        {
            // A null filename returns the directory itself; any other name is joined onto it.
            return filename == null ? _context.GetExternalFilesDir((string)null).AbsolutePath : Path.Combine(_context.GetExternalFilesDir(null).AbsolutePath, filename);
        }

        public async Task<string> ReadAsString(string filename)
        {
            string text;
            while (true)
            {
                try
                {
                    var filePath = GetPlatformFilePath(filename);
                    if (File.Exists(filePath))
                    {
                        using (StreamReader streamReader = new StreamReader(filePath))
                        {
                            string str = await streamReader.ReadToEndAsync();
                            text = str;
                            break;
                        }
                    }
                    else
                        throw new Exception();
                }
                catch (IOException)
                {
                    // Example: a file that raises IOException because another writer holds it is
                    // retried every 100 ms, with no limit on attempts.
                    await Task.Delay(100);

                }

            }

            return text;
        }

        public async Task<string> ReadFromAssets(string filename)
        {
            string content = null;
            var assets = _context.Assets;

            // The read is synchronous, so the returned task is already complete when the caller
            // receives it.
            using (StreamReader sr = new StreamReader(assets.Open(filename)))
            {
                content = sr.ReadToEnd();
            }

            return content;
        }

        public string GetPlatformAbsoluteFilePath()
        {
            return _context.GetExternalFilesDir(null).AbsolutePath;
        }
    }
}
