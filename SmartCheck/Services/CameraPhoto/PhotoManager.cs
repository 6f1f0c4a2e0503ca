/*
 * Takes a photo with the device camera through the Media plugin. It returns the resulting
 * MediaFile together with an in-memory copy of the image. The plugin is initialized first. Camera
 * and storage permissions are then checked and requested when not granted, plus media permission
 * on platforms other than iOS. After that the camera's availability is checked before the capture
 * is started. A missing camera, a cancelled capture and any exception all return (null, null). The
 * missing camera and exception cases also show a localized alert on the main thread.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using SmartCheck.Localization;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SmartCheck.Services.CameraPhoto
{
    public static class PhotoManager
    {
        public static async Task<(MediaFile fotoFile,MemoryStream photoStem)> TakePhoto(string namePhoto,string nameDirectoryFolder, int compressionQuality =50)
        {
            try
            {
                //posibles values 0 means lowest quality and 100 means the best quality
                //TakePhotoAsync() returns a MediaFile object which you can use to:
                //obtain or view the image's file path(see "FilePath" field)
                //get the image as a Stream object for manipulation or uploading to a remote server(see "GetStream()" method)
                //dispose of the MediaFile object(using "Dispose()")
                //Note: The TakePhotoAsync() method returns a null value if no image was captured


                await CrossMedia.Current.Initialize();


                #region PERMISSIONS

                // Each permission is only requested when its current status is not Granted, so
                // users who already allowed it see no prompt.
                var camera = await Permissions.CheckStatusAsync<Permissions.Camera>();
                if (!camera.Equals(PermissionStatus.Granted))
                    camera = await Permissions.RequestAsync<Permissions.Camera>() ;

                var readstorage = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                if (!readstorage.Equals(PermissionStatus.Granted))
                    readstorage = await Permissions.RequestAsync<Permissions.StorageRead>();

                var writestorage = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                if (!writestorage.Equals(PermissionStatus.Granted))
                    writestorage = await Permissions.RequestAsync<Permissions.StorageWrite>();
                   
                   
                // The Media permission request is skipped on iOS and made on every other platform.
                if (!Device.RuntimePlatform.Equals("iOS"))
                {
                    var media = await Permissions.CheckStatusAsync<Permissions.Media>();
                    if (!media.Equals(PermissionStatus.Granted))
                    media = await Permissions.RequestAsync<Permissions.Media>();
                }
#endregion

                // Covers devices with no camera and those where photo capture is not supported.
                // Either case ends with an alert and (null, null) without opening the camera.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Attention"), AppResources.ResourceManager.GetString("txt_NoCameraAvailable"), AppResources.ResourceManager.GetString("txt_Accept")));
                    return (null,null);
                }

                string extensionImage = "jpg";

                // The file is named from namePhoto with a .jpg extension, e.g. "check1" becomes
                // "check1.jpg". A null nameDirectoryFolder becomes an empty directory name.
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = nameDirectoryFolder??"",
                    Name = $"{namePhoto}.{extensionImage}",
                    SaveToAlbum = false,
                    CompressionQuality = compressionQuality,
                   
                });

                if (file == null)
                {
                    return (null, null);
                }

                //Convertimos la foto en streams para poderla enviar directamente
                var photoStem = new MemoryStream();
                // The photo is copied into memory so the caller can send it without reopening the
                // file.
                await file.GetStream().CopyToAsync(photoStem);

                return (file,photoStem);
            }
            catch (Exception e)
            {
                string message = "";
                // A camera-permission failure is recognised by its exact message and gets a
                // dedicated text. Other errors show the generic photo error followed by the
                // exception's own message.
                if (e.Message == "Camera permission(s) are required.")
                {
                    message = AppResources.ResourceManager.GetString("txt_androidPermissionCamera") ?? "";
                }
                else
                {
                    message = $"{AppResources.ResourceManager.GetString("txt_ErrorTakingPhoto")} - {e.Message}";
                }

                Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Attention"), message, AppResources.ResourceManager.GetString("txt_Accept")));
            }

            // Only reached after an exception has been caught and reported.
            return (null, null);
        }
    }
    
}
