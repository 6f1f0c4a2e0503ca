/*
 * Reads and writes app files through a platform IFileManager resolved once from DependencyService,
 * encrypting and decrypting the text with Security by default. A null passphrase falls back to the
 * platform's default passphrase, so a file written with the default reads back with the default.
 * The typed variants add a Json.NET step: WriteToFile serializes before WriteStringToFile, and
 * ReadAsType deserializes after ReadAsString. Asset files come through ReadFromAssets with the
 * same decrypt step and have no write counterpart.
 */
using Xamarin.Forms;
using System.IO;
using System.Threading.Tasks;
using weldeLix.Tools;
using Newtonsoft.Json;
using System;

namespace weldeLix.Services.FileStorage {
    public class FileManager {
        static FileManager() {
            Instance = new FileManager();
        }

        private FileManager() {
            _platformFileManager = DependencyService.Get<IFileManager>();
        }

        public static FileManager Instance { get; }

        private readonly IFileManager _platformFileManager;

        /// <summary>
        /// Reads the contents of the specified file.
        /// </summary>
        /// <param name="filename">Filename.</param>
        public async Task<string> ReadAsString(string filename, bool encrypted = true, string passphrase=null) {
            string data = await _platformFileManager.ReadAsString(filename);
            if (encrypted) {
                string pass = passphrase ?? _platformFileManager.GetPlatformDefaultPassphrase();
                return await Security.Decrypt(data, pass);
            }
            return data;
        }

        public async Task<T> ReadAsType<T>(string filename, bool encrypted = true, string passphrase=null) {
            string json = await this.ReadAsString(filename, encrypted, passphrase);
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// The StreamWriter replaces any existing content. On an IOException, such as the file
        /// being held elsewhere, the loop waits 100 ms and tries again with no limit, so the call
        /// returns only once a write succeeds or another exception escapes.
        /// </summary>
        public async Task WriteStringToFile(string data, string filename, bool encrypt = true, string passphrase=null) {
            var filepath = _platformFileManager.GetPlatformFilePath(filename);

            bool done = false;
            while(done == false) {
                try {
                    using (StreamWriter sw = new StreamWriter(filepath)) {
                        if (encrypt) {
                            string pass = passphrase ?? _platformFileManager.GetPlatformDefaultPassphrase();
                            data = await Security.Encrypt(data, pass);
                        }
                        // WriteLineAsync adds a line terminator after the data.
                        await sw.WriteLineAsync(data);
                        done = true;
                    }
                }

                catch (IOException) {
                    await Task.Delay(100);
                }
            }
            
        }

        public async Task WriteToFile<T>(T objectToSerialize, string filename, bool encrypt = true, string? passphrase = null) {
            string data = JsonConvert.SerializeObject(objectToSerialize);
            await this.WriteStringToFile(data, filename, encrypt, passphrase);
        }

        public async Task<string> ReadAsStringAssetsFile(string filename, bool encrypt = true, string? passphrase = null) {
            string data = await _platformFileManager.ReadFromAssets(filename);
            if (encrypt) {
                string pass = passphrase ?? _platformFileManager.GetPlatformDefaultPassphrase();
                return await Security.Decrypt(data, pass);
            }
            return data;
        }

        public async Task<T> ReadAsTypeAssetsFile<T>(string filename, bool encrypt = true, string passphrase = null) {
            string json = await this.ReadAsStringAssetsFile(filename, encrypt, passphrase);
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// File.Delete does not throw for a missing file, so a name that does not exist still
        /// returns true; false means an exception such as a bad path or denied access.
        /// </summary>
        public bool DeleteFile(string filename) {
            try {
                File.Delete(this._platformFileManager.GetPlatformFilePath(filename));
                return true;
            }
            catch {
                return false;
            }
        }

        public string GetPlatformFilePath(string filename) {
            return this._platformFileManager.GetPlatformFilePath(filename);
        }

        public string GetPlatformAbsolutePath() {
            return this._platformFileManager.GetPlatformAbsoluteFilePath();
        }
    }
}
