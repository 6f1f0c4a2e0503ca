/*
 * Registers the device with the server once and keeps the API token it returns. Register first
 * uses a token already in memory, then one saved in reg.gd, and only posts a RegistrationPackage
 * through RequestManager when neither exists or a forced registration is asked for. The
 * Registering flag, copied onto RequestManager along with the request UID, stays set from the post
 * until OnRegistrationOK or OnRegistrationError clears it, and GetApiToken waits on that flag
 * before returning the token. The single instance is built in the static constructor and stays
 * subscribed to connection changes until Dispose.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using weldeLix.Models.Requests;
using weldeLix.Services.FileStorage;
using weldeLix.Services.InternetConnection;
using weldeLix.Services.WebRequests;
using weldeLix.Tools;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace weldeLix.Services.Registration
{
  public class RegistrationManager : IDisposable
  {
    public delegate void Registration_ERROR(RegisterError error,
                                            RequestErrorType requestError = RequestErrorType.UnhandledException,
                                            string message = "");

    public delegate void Registration_OK();

    private const string CONFIGFILE = "reg.gd";

    /// <summary>
    /// Copies InternetConnectionManager.Connected once in the constructor, then is kept current by
    /// _OnConnectionChangedEvent.
    /// </summary>
    private bool _connected;
    /// <summary>
    /// Callbacks from the latest Register call; each call replaces them, so the pending request
    /// reports to whoever called last.
    /// </summary>
    private Registration_OK _actionOk;
    private Registration_ERROR _actionError;

    /// <summary>
    /// Null until loaded from reg.gd or received from the server; GetApiToken throws while it is
    /// null.
    /// </summary>
    private string _apiToken;
    private bool _enabled;

    private IRegisterConfig registerConfig;

    //////////////////////////////////
    #region Singleton

    static RegistrationManager()
    {
      Instance = new RegistrationManager();
    }

    private RegistrationManager()
    {
      // subscribe to changes in connection status
      InternetConnectionManager.Instance.OnConnectionChangedEvent += _OnConnectionChangedEvent;
      _connected = InternetConnectionManager.Instance.Connected;
      Registering = false;
    }

    public static RegistrationManager Instance { get; }

    #endregion Singleton

    ///////////////////////////////////
    #region Public Attributes
    public bool Registering { get; private set; }

    #endregion Public Attributes

    ///////////////////////////////////
    #region Public Methods

    public async Task<string> Register(Registration_OK registration_OK, Registration_ERROR registration_ERROR, bool force_register = false)
    {
      // A new ID on every call; it tags the web request and is returned only when a registration
      // is attempted.
      var uid = Guid.NewGuid().ToString();
      _actionOk = registration_OK;
      _actionError = registration_ERROR;

      // evitar re-registrar si tenemos la configuración guardada
      // o también se puede pasar TRUE cuando queremos forzar el registro

      if ( force_register || _apiToken == null && !await _LoadRegistrationConfig())
      {

        // Reached when force_register is true, or when there is no token in memory and reg.gd
        // cannot be loaded. Because && binds tighter than ||, the file is not read if
        // force_register is true or a token is already held.
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
          await _Request_Register(uid);
        }
        else
        {
          // No request is sent here, but the uid is still returned below.
          _actionError?.Invoke(RegisterError.InternetIssue, RequestErrorType.UnhandledException, "");
        }
        return uid;
      }
      // Already registered, so the OK callback runs at once and null is returned instead of a uid.
      registration_OK?.Invoke();
      return null;
    }

    public async Task<string> GetApiToken()
    {
      // Polls every 500 ms on a pool thread until the registration in progress finishes. A caller
      // that asks mid-registration therefore gets the new token and not the exception below.
      if (Registering)
        await Task.Run(async () =>
        {
          while (Registering)
            await Task.Delay(500);
        });
      if (_apiToken == null)
        throw new ApplicationException("APITOKEN REQUESTED WITHOUT REGISTRATION EXECUTED");
      return _apiToken;
    }

    public void ConfigRegister(IRegisterConfig config)
    {
      this.registerConfig = config;
    }

    #endregion Public Methods

    ////////////////////////////////////
    #region Private Methods

    #region Event Handlers

    private void _OnConnectionChangedEvent(bool connected)
    {
      _connected = connected;
    }

    #endregion Event Handlers

    #region Register Config File

    private async Task<bool> _LoadRegistrationConfig()
    {
      try
      {
        // Any failure here, including a missing or unparsable file, falls into the catch and
        // returns false, so Register goes on to post a request.
        var jsonFileContent = await FileManager.Instance.ReadAsType<RegistrationResponse>(CONFIGFILE, true, null);
        _apiToken = jsonFileContent.ApiToken;
        _enabled = jsonFileContent.Enabled;

        return true;
      }
      catch
      {
        // no hace nada, seguirá el registro
      }
      return false;
    }

    private async Task _SaveRegistrationConfig(RegistrationResponse reg)
    {
      await FileManager.Instance.WriteToFile<RegistrationResponse>(reg, CONFIGFILE, true, null);
    }

    #endregion Register Config File

    #region Web Response Handlers

    private async Task _Request_Register(string uid)
    {
      // Set before the request is created, so GetApiToken waits from this point on.
      Registering = RequestManager.Instance.Registering = true;
      RequestManager.Instance.RegisterRequestUID = uid;
      // Only the language is set here, for example "es-ES" from the current culture; the other
      // fields keep their defaults.
      var json = JsonConvert.SerializeObject(new RegistrationPackage { Device_Language = System.Globalization.CultureInfo.CurrentCulture.Name });
      await RequestManager.Instance.CreateRequest(new BasicWebRequest<RegistrationResponse>(RequestManager.Instance.GetServerConfig<ServerConfig>().HttpClient, HttpMethod.Post, RequestManager.Instance.GetRegistrationUrl(), json, OnRegistrationOK, OnRegistrationError) { ID = uid });
    }

    // llama al callback definido con la respuesta ok del server
    private async Task OnRegistrationOK(IWebRequestData requestExecuted, RegistrationResponse requestResult)
    {
      // The token is stored before the flags are cleared below, so a GetApiToken waiter that
      // resumes can already see it.
      _apiToken = requestResult.ApiToken;
      _enabled = requestResult.Enabled;

      // Persisted so that the next Register call loads it instead of posting again.
      await _SaveRegistrationConfig(requestResult);

      RequestManager.Instance.Registering = false;
      RequestManager.Instance.RegisterRequestUID = null;
      Registering = false;
      _actionOk?.Invoke();
    }

    // llama al callback definido con el error producido
    private Task OnRegistrationError(RequestErrorType requestError, IWebRequestData request, string error)
    {
      // Clears the same state as the OK path but leaves any earlier _apiToken untouched.
      RequestManager.Instance.Registering = false;
      RequestManager.Instance.RegisterRequestUID = null;
      Registering = false;
      _actionError?.Invoke(RegisterError.ServerFailure, requestError, error);
      return Task.CompletedTask;
    }

    #endregion Web Response Handlers

    #endregion Private Methods

    #region Disposable Members

    public void Dispose()
    {
      // desubscribir evento connection
      InternetConnectionManager.Instance.OnConnectionChangedEvent -= _OnConnectionChangedEvent;
    }

    #endregion Disposable Members

    public class RegistrationResponse
    {
      public string ApiToken { get; set; }

      [JsonConverter(typeof(JsonBooleanConverter))]
      public bool Enabled { get; set; }
    }

    public enum RegisterError
    {
      InternetIssue,
      ServerFailure
    }

    public class RegistrationPackage
    {

      public string Device_Language { get; set; }
      public string Device_Id { get; set; } = CrossDeviceInfo.Current.Id;
      public string Device_Tokenpush { get; set; } = "XXXX";
      /// <summary>
      /// Keeps the text after the last dot, so a value with no dots, such as "Android", is kept
      /// whole.
      /// </summary>
      public string Device_Os { get; set; } = Device.RuntimePlatform.Split('.').Last();
      public string Device_Version { get; set; } = CrossDeviceInfo.Current.Version;
      public string Device_Brand { get; set; } = CrossDeviceInfo.Current.Manufacturer;
      public string Device_Model { get; set; } = CrossDeviceInfo.Current.Model;
      public string Device_Latitude { get; set; } = "0";
      public string Device_Longitude { get; set; } = "0";
    }
  }
}
