/*
 * Singleton wrapper that resolves the platform's IFileManager through the Xamarin.Forms
 * DependencyService once, when the static constructor builds Instance, and forwards each call to
 * it unchanged.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SmartCheck.Services.Files
{
    public class FileManager
    {
        public static FileManager Instance { get; }

        private readonly IFileManager fileManager;

        static FileManager()
        {
            Instance = new FileManager();
        }

        private FileManager()
        {
            fileManager = DependencyService.Get<IFileManager>();
        }

        public void ViewFile(string filename)
        {
            fileManager.ViewFile(filename);
        }

        /// <summary>
        /// Returns the platform's external storage path; LoginHelper combines it with the login
        /// file name to find the older login file.
        /// </summary>
        public string GetAppStorage()
        {
            return fileManager.GetExternalStorage();
        }

        public void SaveToGallery(string name, byte[] bytes)
        {
            fileManager.SaveToGallery(name, bytes);
        }

        public Task<string> GenerateQR(string name, string code)
        {
            return fileManager.GenerateQR(name, code);
        }
    }
}
