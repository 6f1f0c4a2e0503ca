/*
 * Declares the service contracts the app codes against: a popup with an accept callback and an
 * optional cancel callback, navigation that also reports orientation and device type, version
 * migration, file viewing, gallery saving and QR generation, and a transform of image bytes that
 * takes a latitude and longitude.
 */
using System;
using System.Threading.Tasks;
using SmartCheck.Models;

namespace SmartCheck.Services
{
    public interface ICustomPopUpService
    {
        /// <summary>
        /// onCancelled defaults to null, so a caller that only reacts to acceptance passes a single
        /// callback.
        /// </summary>
        Task OpenPopUpAsync(CustomPopUpInitializeParameters popUpInitializeParameters, Action onAccepted, Action onCancelled = null);
        Task ClosePopUpAsync();
    }

    public interface INavigationService
    {
        bool IsLandscapeMode { get; }
        bool IsTabletDevice { get; }
        event EventHandler IsLandscapeChanged;
        Task PopAsync();
        Task PushAsyncPage(Xamarin.Forms.Page view, bool keepCurrent = true);
    }
}

namespace SmartCheck.Services.Migration
{
    public interface IMigrationManager
    {
        Task MigrateVersion();
    }
}

namespace SmartCheck.Services.Files
{
    /* Servicio de plataforma (DependencyService) */
    public interface IFileManager
    {
        void ViewFile(string filename);
        string GetExternalStorage();
        void SaveToGallery(string name, byte[] bytes);
        /* Devuelve la ruta del PNG generado, o vacio si falla */
        Task<string> GenerateQR(string name, string code);
    }
}

namespace SmartCheck.Services.Watermark
{
    /* Servicio de plataforma (DependencyService) */
    public interface IAddWatermark
    {
        byte[] AddWatermark(byte[] image, double latitude, double longitude);
    }
}
