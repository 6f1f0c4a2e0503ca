/*
 * Logs the same credentials into four back-end servers and gathers the outcome into one awaited
 * result. Each server gets a POST of the serialized alias and password through RequestManager. The
 * success and error callbacks classify each response by substrings of its URL and record "correct"
 * or the error text under that server's key. On success they also store the JWT in Preferences and
 * in the server config's Authorization header. The first non-empty success body becomes the saved
 * user data. When four keys are recorded, the shared TaskCompletionSource is completed with the
 * dictionary and user data, and all static state is reset for the next login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using weldeLix.Services.Login.LoginServicios;
using weldeLix.Models.Requests;
using Newtonsoft.Json;
using Xamarin.Essentials;
using weldeLix.Services.WebRequests;
using SmartCheck.ServerConfigs;
using System.Net.Http;
using weldeLix.Models.DOs;

namespace SmartCheck.Services.Login
{
    public static class LoginModularization
    {
        /// <summary>
        /// Serialized as the request body for every login call; its property names become the JSON
        /// field names.
        /// </summary>
        private struct LoginData
        {
            public string UserAlias { get; set; }
            public string Password { get; set; }
        }

        /// <summary>
        /// Keyed by server name (blueprint, checklist, identity, library); reaching a count of four
        /// is the completion signal.
        /// </summary>
        private static Dictionary<string, string> resultLogins = new Dictionary<string, string>();
        /// <summary>
        /// Filled by the first successful response with a non-empty body and kept for later ones;
        /// reset to null after completion.
        /// </summary>
        private static SavedLoginServicios_Mod userData;

        /// <summary>
        /// Variable para la gestión de respuestas Asincronas
        /// </summary>
        private static TaskCompletionSource<(Dictionary<string, string>, SavedLoginServicios_Mod)> taskCompletionSource;

        /// <summary>
        /// Kept in a static so OnLoginOK can build the saved login from the same alias and
        /// password.
        /// </summary>
        private static LoginData loginData;

        /// <summary>
        /// Realizamos el Loggin con todos los Servidores para recibir el JWT de cada uno
        /// </summary>
        /// <param name="userAlias"></param>
        /// <param name="pass"></param>
        public static async Task<(Dictionary<string, string>, SavedLoginServicios_Mod)> MakeLoginModularizated(string userAlias, string pass)
        {
            loginData = new LoginData()
            {
                UserAlias = userAlias,
                Password = pass
            };

            string json = JsonConvert.SerializeObject(loginData);
            // Reuses a pending completion source if one exists, so a second call made before the
            // first completes awaits the same result.
            var loginCompletion = taskCompletionSource ??= new TaskCompletionSource<(Dictionary<string, string>, SavedLoginServicios_Mod)>();

            // Requests go out one after another, but the combined result arrives only through
            // OnLoginOK and OnLoginError, so the final await on loginCompletion is what waits for
            // all four answers.
            await LoginInBluePrintServer(json);
            await LoginInChecklistServer(json);
            await LoginInIdentityServer(json);
            await LoginInLibraryServer(json);

            return await loginCompletion.Task;
        }

        private static async Task LoginInBluePrintServer(string json)
        {
            var stringWebRequest = new StringWebRequest(ServerConfig_Blueprint.Instance.HttpClient, HttpMethod.Post, ServerConfig_Blueprint.Instance.GetLoginUrl(), json, OnLoginOK, OnLoginError)
            {
                IgnoreFields = true
            };

            await RequestManager.Instance.CreateRequest(stringWebRequest);
        }

        private static async Task LoginInChecklistServer(string json)
        {
            var stringWebRequest = new StringWebRequest(ServerConfig_Checklist.Instance.HttpClient, HttpMethod.Post, ServerConfig_Checklist.Instance.GetLoginUrl(), json, OnLoginOK, OnLoginError)
            {
                IgnoreFields = true
            };

            await RequestManager.Instance.CreateRequest(stringWebRequest);
        }

        private static async Task LoginInIdentityServer(string json)
        {
            var stringWebRequest = new StringWebRequest(ServerConfig_Identity.Instance.HttpClient, HttpMethod.Post, ServerConfig_Identity.Instance.GetLoginUrl(), json, OnLoginOK, OnLoginError)
            {
                IgnoreFields = true
            };

            await RequestManager.Instance.CreateRequest(stringWebRequest);
        }

        private static async Task LoginInLibraryServer(string json)
        {
            var stringWebRequest = new StringWebRequest(ServerConfig_Library.Instance.HttpClient, HttpMethod.Post, ServerConfig_Library.Instance.GetLoginUrl(), json, OnLoginOK, OnLoginError)
            {
                IgnoreFields = true
            };

            await RequestManager.Instance.CreateRequest(stringWebRequest);
        }


        /// <summary>
        /// Records the error text under the server key matched from the URL; a URL that matches
        /// none of the four adds nothing and so never moves the count toward four.
        /// </summary>
        private static Task OnLoginError(RequestErrorType requestErrorType, IWebRequestData requestExecuted, string errorGiven)
        {
            if (requestExecuted.URL.Contains("blueprint"))
            {
                resultLogins.Add("blueprint", errorGiven);
            }
            else if (requestExecuted.URL.Contains("checklist") || requestExecuted.URL.Contains("smartcheck"))
            {
                resultLogins.Add("checklist", errorGiven);
            }
            else if (requestExecuted.URL.Contains("identity"))
            {
                resultLogins.Add("identity", errorGiven);
            }
            else if (requestExecuted.URL.Contains("library"))
            {
                resultLogins.Add("library", errorGiven);
            }


            // Cuando recibamos los datos de los 4 servidores (correctos o incorrectos) podemos ir a la App
            if (resultLogins.Count == 4)
            {
                AllLoginAnswerCompleted();
            }

            return Task.CompletedTask;
        }
        private static Task OnLoginOK(IWebRequestData requestExecuted, string requestResult)
        {
            if (!string.IsNullOrEmpty(requestResult) && userData == null)
            {
                VersionTracking.Track();

                // Only the first element of the returned array is kept as the user's auth data.
                DO_UserAuthServicios_Mod[] userAuthServicios = JsonConvert.DeserializeObject<DO_UserAuthServicios_Mod[]>(requestResult);
                userData = new SavedLoginServicios_Mod(loginData.UserAlias, loginData.Password, DateTime.Now)
                {
                    UserAuthServicios = userAuthServicios[0]
                };

                // Environment is fixed to "PRO" whichever server answered.
                userData.Environment = "PRO";
                userData.AppVersion = VersionTracking.CurrentVersion;
            }

            // URL matching is ordered: a URL containing both "blueprint" and "library" counts as
            // blueprint.
            if (requestExecuted.URL.Contains("blueprint"))
            {
                resultLogins.Add("blueprint", "correct");
                // Each server's token goes under its own Preferences key and into that server's
                // HttpClient header, so later requests to that server carry it.
                Preferences.Set("blueprintToken", requestExecuted.TokenJwt);

                /* Añadimos el token de cabecera Authorization */
                ServerConfig_Blueprint.Instance.AddTokenFromHeaderAuthorization(requestExecuted.TokenJwt);
            }
            else if (requestExecuted.URL.Contains("checklist") || requestExecuted.URL.Contains("smartcheck"))
            {
                resultLogins.Add("checklist", "correct");
                Preferences.Set("checklistToken", requestExecuted.TokenJwt);

                /* Añadimos el token de cabecera Authorization */
                ServerConfig_Checklist.Instance.AddTokenFromHeaderAuthorization(requestExecuted.TokenJwt);
            }
            else if (requestExecuted.URL.Contains("identity"))
            {
                resultLogins.Add("identity", "correct");
                Preferences.Set("identityToken", requestExecuted.TokenJwt);

                /* Añadimos el token de cabecera Authorization */
                ServerConfig_Identity.Instance.AddTokenFromHeaderAuthorization(requestExecuted.TokenJwt);
            }
            else if (requestExecuted.URL.Contains("library"))
            {
                resultLogins.Add("library", "correct");
                Preferences.Set("libraryToken", requestExecuted.TokenJwt);

                /* Añadimos el token de cabecera Authorization */
                ServerConfig_Library.Instance.AddTokenFromHeaderAuthorization(requestExecuted.TokenJwt);
            }

            // Cuando recibamos los datos de los 4 servidores (correctos o incorrectos) podemos ir a la App
            if (resultLogins.Count == 4)
            {
                AllLoginAnswerCompleted();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// El resultado de todas las peticiones ha sido completada, realizamos la ultima llamada a el primero que pidio el login para obtener la respuesta asincrona
        /// </summary>
        private static void AllLoginAnswerCompleted()
        {
            // The caller receives the current dictionary instance, and the fields are then
            // replaced with new objects rather than cleared, so the returned dictionary keeps its
            // entries.
            taskCompletionSource?.TrySetResult((resultLogins, userData));
            taskCompletionSource = null;
            resultLogins = new Dictionary<string, string>();
            userData = null;
        }
    }
}
