/*
 * Lets the user pick a file from the device, keeps a copy in the app's storage folder and returns
 * the file's name with its contents in memory. A picked file goes through a size check. Its stream
 * is then read twice: once into the returned MemoryStream and once into a file of the same name
 * under FileManager's app storage. The second copy is skipped if a file with that name already
 * exists there. A cancelled pick, a file that is too large and any exception all return (null,
 * null). The last two also show a localized alert on the main thread.
 */
using SmartCheck.Localization;
using SmartCheck.Services.Files;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SmartCheck.Services.AgregateFile
{
    public class AgregateFileManager
    {
        /// <summary>
        /// Choose a file from the device
        /// </summary>
        public static async Task<(string name,MemoryStream memoryStream)> TakeFile()
        {


            try
            {
                var customFileType = new FilePickerFileType(
                new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    { DevicePlatform.Android, new[] { "image/*","application/pdf","application/msword","application/vnd.ms-excel","application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                            "video/*"} }, // or general type: 'image/png'
                    { DevicePlatform.iOS, new[]{"public.png", "public.jpeg", "com.adobe.pdf", "com.microsoft.bmp",
                            "com.microsoft.word.doc","com.microsoft.excel.xls", "org.openxmlformats.wordprocessingml.document",
                            "com.microsoft.windows-\u200Bmedia-wmv"} }, // UTType values

                });



                PickOptions options = new PickOptions
                {
                    PickerTitle = AppResources.ResourceManager.GetString("txt_SelectFile"),
                    FileTypes = customFileType,

                };

                // A null result means the user closed the picker without choosing, and the method
                // falls through to return (null, null).
                FileResult resultFilePick = await FilePicker.PickAsync(null);

                if (resultFilePick != null)
                {

                    //Compruebo el tamaño; si pesa demasiado lo aviso

                    FileInfo fileInfo = new FileInfo(resultFilePick.FullPath);
                    // 10485760 bytes is 10 × 1024 × 1024, so files up to exactly 10 MiB are
                    // accepted and anything larger only triggers the size alert.
                    if (fileInfo.Length <= 10485760)
                    {                        
                        MemoryStream memoryStream = new MemoryStream();
                        await (await resultFilePick.OpenReadAsync()).CopyToAsync(memoryStream);

                        string destpath = FileManager.Instance.GetAppStorage();

                        string filepath = Path.Combine(destpath, resultFilePick.FileName);

                        // A fresh read stream is opened because the first one has already been
                        // consumed by the copy into memoryStream.
                        var originalFile= await resultFilePick.OpenReadAsync();
                        
                        // An existing file with the same name is left untouched and not
                        // overwritten, even if its contents differ. The in-memory copy is still
                        // returned.
                        if (!File.Exists(filepath))
                        {
                            var newFile = File.Create(filepath);
                            originalFile.CopyTo(newFile);
                            newFile.Close();
                        }
                        return (resultFilePick.FileName, memoryStream);

                    }
                    else
                    {
                        // The alert is posted to the main thread because this code may resume off
                        // the UI thread after the awaits, and DisplayAlert must run on the UI
                        // thread.
                        Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Attention"),
                                AppResources.ResourceManager.GetString("txt_ErrorFileSizeIsTooMuch"), 
                                AppResources.ResourceManager.GetString("txt_Accept")));
                    }
                }

            }
            catch (Exception ex)
            {

                string message = "";

                // The exception is matched by its exact message text, so a denied storage-read
                // permission gets its own explanation. Any other failure, including a change in
                // that wording, gets the generic file error.
                if (ex.Message == $"StorageRead permission was not granted: Denied")
                {
                    message = AppResources.ResourceManager.GetString("txt_androidPermissionFiles")??"";
                }
                else
                {
                    message = AppResources.ResourceManager.GetString("txt_ErrorTakingFile")??"";
                }

                Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Attention"), 
                    message, 
                    AppResources.ResourceManager.GetString("txt_Accept")));

            }


            // Reached on cancel, on an oversized file and after any caught exception.
            return (null,null) ;
        }
    }
}
