/*
 * Opens an SQLite async connection to a database file in the app-specific external files
 * directory. When asked, it first seeds that file from the bundled asset with the same relative
 * name. A file that already exists is never overwritten, so the asset is copied only when the
 * target is missing.
 */
using System;
using System.IO;
using weldeLix.Services.DatabaseConnection;
using weldeLix.Services.FileStorage;
using SQLite;

[assembly: Xamarin.Forms.Dependency(typeof(weldeLix.Droid.Services.DatabaseConnection.AndroidDatabaseConnection))]
namespace weldeLix.Droid.Services.DatabaseConnection
{
    public class AndroidDatabaseConnection : IDBInterface
    {
        SQLiteAsyncConnection IDBInterface.CreateConnection(string db, bool copyFromAssets)
        {
            var path = db;
            // Passing null requests the root of the app's external files directory rather than a
            // named subfolder.
            string documentsPath = Android.App.Application.Context.GetExternalFilesDir((string)null).AbsolutePath;

            if (!Directory.Exists(documentsPath))
            {
                Directory.CreateDirectory(documentsPath);
            }
            string fullPath = System.IO.Path.Combine(documentsPath, path);

            if (copyFromAssets)
            {

                // Keeps an existing database, so its data survives later calls with copyFromAssets
                // set to true.
                if (!File.Exists(fullPath))
                {
                    // db serves both as the asset name and as the target file name, so it must
                    // match an asset when copying.
                    using (var br = new BinaryReader(Android.App.Application.Context.Assets.Open(path)))
                    {
                        using (var bw = new BinaryWriter(new FileStream(fullPath, FileMode.Create)))
                        {
                            byte[] buffer = new byte[2048];
                            int length = 0;
                            // Copies in 2048-byte chunks until Read returns 0 at the end of the
                            // asset stream.
                            while ((length = br.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                bw.Write(buffer, 0, length);
                            }
                        }
                    }
                }
            }
            Console.WriteLine("ANDROID CONNECTION IN PROGRESS : "+fullPath);

            // In sqlite-net the false argument is storeDateTimeAsTicks, so DateTime values are
            // stored as text.
            var connection = new SQLiteAsyncConnection(fullPath, false);

            Console.WriteLine("ANDROID CONNECTION RETURN");
            return connection;
        }
    }
}
