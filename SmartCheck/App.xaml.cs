/*
 * Builds the app's starting state when the application object is created. It loads its XAML
 * resources, starts a logger, and registers a cache key factory resource. Once per process, it
 * also starts data-sync configuration, table creation and version migration without waiting for
 * them. It then shows the login page as root. It stores the UI culture at startup so OnResume can
 * log whether the language changed while the app was in the background.
 */
using SmartCheck.Common;
using SmartCheck.Features.Login;
using SmartCheck.Helpers;
using SmartCheck.Localization;
using SmartCheck.Services;
using SmartCheck.Services.Migration;
using System;
using System.Globalization;
using AsyncAwaitBestPractices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using weldeLix.Models;
using weldeLix.Services.Navigation;
using weldeLix.Services.Logger;

namespace SmartCheck
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Xamarin.Forms.Application
    {
        private static CultureInfo startCulture;
        public App()
        {
            InitializeComponent();

            new LoggerService("SmartCheckLogFile", true);

            if(!GlobalKeys.IsDataSyncConfigBuilded)
            {
                var config = new DataSyncConfig();
                config.ConfigDataToDownload().SafeFireAndForget();
                AppSettings.CreateWriteTables().SafeFireAndForget();
                MigrationManager.Instance.MigrateVersion().SafeFireAndForget();
                // The flag is set as soon as the three tasks start, not when they finish, so
                // building another App skips them even if they are still running.
                GlobalKeys.IsDataSyncConfigBuilded = true;
            }

            startCulture = CultureInfo.CurrentUICulture;

            Resources.Add("CustomKeyFactory", new CustomCacheKeyFactory());

            NavigationManager.Instance.SetRootPage(new LoginView());
        }

        protected override void OnResume()
        {
            base.OnResume();

            // This only logs the result and reloads nothing; the old name comes from
            // AppResources.Culture, which may be null.
            if (startCulture != CultureInfo.CurrentUICulture)
            {
                Console.WriteLine($"Detectado cambio de idioma de {AppResources.Culture?.DisplayName} a {CultureInfo.CurrentUICulture.DisplayName}");
            }
            else
            {
                Console.WriteLine("No se ha detectado cambio de idioma");
            }
        }
    }
}
