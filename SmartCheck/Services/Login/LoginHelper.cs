/*
 * Persists and restores the saved login and tears down the session. GetLastLogin reads the JSON
 * from SecureStorage, falls back to Preferences, and moves any value found there into
 * SecureStorage; SaveLoginData writes the same key and clears the Preferences copy.
 * GetLastLoginAnt reads an older file-based login format. CloseSessionLogin clears the auth state,
 * drops the expired-token and sync subscriptions, removes the bearer token from the four server
 * configs and returns to the login page.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SmartCheck.Services.Files;
using Xamarin.Essentials;
using SmartCheck.Common;
using weldeLix.Services.Login.LoginServicios;
using SmartCheck.ServerConfigs;
using SmartCheck.Features.Login;
using SmartCheck.Services.ExpiredToken;
using SmartCheck.Services.Syncronization;

namespace SmartCheck.Services.Login
{
    public static class LoginHelper
    {
        public static async Task<SavedLoginServicios_Mod> GetLastLogin()
        {
            // Default returned when nothing is stored or any step throws: empty alias and password
            // stamped with the current time, so the result is never null.
            var login = new SavedLoginServicios_Mod("", "", DateTime.Now);

            try
            {
                string jsonLogData = null;
                bool isLegacyData = false;

                // A SecureStorage failure is only logged, so the Preferences fallback below can
                // still run.
                try
                {
                    jsonLogData = await SecureStorage.GetAsync("UserDataLogged");
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                if (string.IsNullOrEmpty(jsonLogData))
                {
                    /* Datos guardados por versiones anteriores */
                    jsonLogData = Preferences.Get("UserDataLogged", null);
                    // Legacy is true only when the Preferences fallback actually found data, so an
                    // empty store triggers no migration.
                    isLegacyData = !string.IsNullOrEmpty(jsonLogData);
                }

                if (!string.IsNullOrEmpty(jsonLogData))
                {
                    login = JsonConvert.DeserializeObject<SavedLoginServicios_Mod>(jsonLogData);
                }

                // Migration runs only after deserialization succeeded; if deserialization throws,
                // the outer catch skips this block and the Preferences copy stays.
                if (isLegacyData)
                {
                    /* Movemos los datos al almacenamiento seguro */
                    await SecureStorage.SetAsync("UserDataLogged", jsonLogData);
                    Preferences.Remove("UserDataLogged");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return login;
        }

        public static async Task<SavedLoginServicios> GetLastLoginAnt()
        {
            try
            {
                if (File.Exists(Path.Combine(FileManager.Instance.GetAppStorage(), GlobalKeys.LoginFile)))
                {
                    return await weldeLix.Services.FileStorage.FileManager.Instance.ReadAsType<SavedLoginServicios>(GlobalKeys.LoginFile);
                }
            }
            catch (Exception ex)
            {
            }

            return null;
        }

        public static void SaveLoginData(SavedLoginServicios_Mod savedLogin)
        {
            var jsonLogData = JsonConvert.SerializeObject(savedLogin);
            /* Guardamos los datos del Login */
            Preferences.Remove("UserDataLogged");
            // The write is started but not awaited, so SaveLoginData returns before SecureStorage
            // has finished.
            _ = SecureStorage.SetAsync("UserDataLogged", jsonLogData);
        }

        public static Task CloseSessionLogin()
        {
            /* Establecemos Userdata a Null */
            GlobalKeys.UserAuth = null;

            /* Ponemos que dejar de sincronizar y ocultamos la imagen de sincronizacion */
            Shared.Instance.UpdatingRotation = false;
            // Disposes the handle stored by SubscribeToExpiredEvent(true), so that call must have
            // run earlier in the session.
            ExpiredTokenService.SubscribeToExpiredEvent(false);
            SyncManagerAppProcces.Instance.DisposeEventSubscription();

            /* Eliminamos el token de cabecera Authorization */
            ServerConfig_Blueprint.Instance.RemoveTokenFromHeaderAuthorization();
            ServerConfig_Checklist.Instance.RemoveTokenFromHeaderAuthorization();
            ServerConfig_Identity.Instance.RemoveTokenFromHeaderAuthorization();
            ServerConfig_Library.Instance.RemoveTokenFromHeaderAuthorization();

            weldeLix.Services.Navigation.NavigationManager.Instance.SetRootPage(new LoginView());

            return Task.CompletedTask;
        }
    }
}
