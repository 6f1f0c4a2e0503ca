using weldeLix.Services.FileStorage;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace weldeLix.Services.Login
{
  /// <summary>
  /// K is the server response type that is deserialized from json, and U is the saved-login type
  /// read back from LoginFile. The user and pass from the last GetLoginJson call are kept so
  /// GetDataToSave can store them.
  /// </summary>
  public abstract class LoginConfig<K, U> : ILoginConfig where U : SavedLogin
  {

    protected string user;
    protected string pass;
    protected K parsedServerResponse;
    private readonly LoginOK _loginOK;
    private readonly LoginError _loginError;
    private readonly LoginCheckValidity _checkUserValidity;

    public delegate Task<(bool valid, string errorMessage)> LoginCheckValidity(K loginParsedData);
    public delegate void LoginError(LoginManager.LoginErrorType inetIssues, string error = null);
    public delegate void LoginOK(SavedLogin loginData);

    public abstract U GetDataToSave(K loginData);

    /// <summary>
    /// Generate the Json to send to server
    /// </summary>
    /// <param name="user">The User</param>
    /// <param name="password">The Password</param>
    /// <returns>The Json to send to the server</returns>
    public abstract string GetJsonToSend(string user, string pass);

    protected LoginConfig(LoginCheckValidity loginCheckValidity, LoginOK loginOK, LoginError loginError)
    {
      this._checkUserValidity = loginCheckValidity;
      this._loginOK = loginOK;
      this._loginError = loginError;
    }

    public virtual string LoginFile => "user.gd";
    public SavedLogin UserLogged { get; set; }

    /// <summary>
    /// <p>Checks the login response from server, you should use this method on the LoginRequest
    /// ProcessOk function, and return its value</p>
    /// </summary>
    /// <param name="result">Server Request result</param>
    /// <returns>TRUE if parse OK and login OK, False if any fails</returns>
    public async Task<(bool valid, string errorMessage)> CheckServerLoginResponse(string result)
    {
      try
      {
        // The catch also covers exceptions thrown by CheckUserValidity or its delegate, so those
        // exceptions also report "Unable to parse response". A body of "null" reaches the delegate
        // as null when K is a reference type.
        this.parsedServerResponse = (K)JsonConvert.DeserializeObject(result, typeof(K));
        return await this.CheckUserValidity();
      }
      catch
      {
        return (false, "Unable to parse response");
      }
    }

    /// <summary>
    /// Checks if the user is valid, by invoking the func getValidity agains :K
    /// </summary>
    /// <returns>TRUE if user is valid, false if not</returns>
    public virtual async Task<(bool isValid, string errorMessage)> CheckUserValidity()
    {
      // If no delegate was given, every server response is rejected.
      if (_checkUserValidity != null)
      {
        return await _checkUserValidity.Invoke(parsedServerResponse);
      }
      return (false, "No LoginCheckValidity function set");
    }

    /// <summary>
    /// <para>Get the Login Json sent to the server for request action</para>
    /// <para>Uses GetJsonToSend to get the json to use</para>
    /// </summary>
    /// <param name="loginUser">The User</param>
    /// <param name="password">The Password</param>
    /// <returns>The Json to send to the server</returns>
    public string GetLoginJson(string loginUser, string password)
    {
      this.user = loginUser;
      this.pass = password;
      return this.GetJsonToSend(user, pass);
    }

    public void LoginExecutionError(LoginManager.LoginErrorType loginErrorType, string error = null)
    {
      // The constructor must be given a non-null loginError.
      this._loginError.Invoke(loginErrorType, error);
    }

    public async Task LoginExecutionOK()
    {
      // When nothing was parsed, no file is written. The callback then receives the current
      // UserLogged, which may be null or an earlier login.
      if (!Equals(this.parsedServerResponse, default(K)))
      {
        this.UserLogged = this.GetDataToSave(parsedServerResponse);
        DeleteSavedLogin();
        await FileManager.Instance.WriteToFile<SavedLogin>(this.UserLogged, this.LoginFile, true, null);
      }
      this._loginOK.Invoke(this.UserLogged);
    }

    /// <summary>
    /// Checks on file if the login exist and is the same as the user / password, and the
    /// date is not at the limit of the time validity (if parameter is informed)
    /// </summary>
    /// <param name="user">The user</param>
    /// <param name="password">The Password</param>
    /// <param name="savedLoginTimeValidity">The max timespan the login can be saved (optional)</param>
    /// <returns>A LoginManager.LoginCheckResult depending on countered values, and the saved login if the tenant and user are the same</returns>
    public virtual async Task<(LoginManager.LoginCheckResult validity, SavedLogin login)> CheckLogin(string user, string password, TimeSpan? savedLoginTimeValidity = null)
    {
      try
      {
        // A missing or unreadable file lands in the catch as NoLoginSaved. A null result also
        // does, through the exception raised when its User is read.
        var savedLogin = await FileManager.Instance.ReadAsType<U>(LoginFile, true, null);
        // si el login tenant user pass coincide
        if (savedLogin.User == user && savedLogin.Pass == password)
        {
          // mira si la validez de saveLogin está activado
          if (savedLoginTimeValidity != null)
          {
            // For example, a login saved at 10:00 and checked at 12:30 gives 2h30. With a 2h
            // validity, CompareTo returns 1, so the login is expired. A span exactly equal to the
            // validity still counts as Ok.
            TimeSpan ts = DateTime.Now.Subtract(savedLogin.Date);
            // valida fecha del login (no debe estar mas atrás del stock de validez)
            if (ts.CompareTo(savedLoginTimeValidity.Value) == 1)
              return (LoginManager.LoginCheckResult.SavedLoginExpired, null);
            this.UserLogged = savedLogin;
            return (LoginManager.LoginCheckResult.Ok, savedLogin);
          }
          this.UserLogged = savedLogin;
          return (LoginManager.LoginCheckResult.Ok, savedLogin);
        }

        // The comparisons are ordinal and case-sensitive. A matching user with a different pass
        // gives PassChanged, and every other mismatch gives UserChanged.
        var validity = savedLogin.User.Equals(user)
          ? LoginManager.LoginCheckResult.PassChanged
          : LoginManager.LoginCheckResult.UserChanged;

        return (validity, null);
      }
      catch
      {
        return (LoginManager.LoginCheckResult.NoLoginSaved, null);
      }
    }

    /// <summary>
    /// Returns the last login Logged in this device
    /// </summary>
    /// <returns></returns>
    public async Task<SavedLogin> GetLastLogin()
    {
      // The file is read only while nothing is cached. A failed read leaves UserLogged null, and
      // the next call tries again.
      if (this.UserLogged == null)
      {
        try
        {
          var savedLogin = await FileManager.Instance.ReadAsType<U>(LoginFile, true, null);
          this.UserLogged = savedLogin;
        }
        catch (Exception)
        {
        }
      }
      return this.UserLogged;
    }

    public void DeleteSavedLogin()
    {
      FileManager.Instance.DeleteFile(this.LoginFile);
    }
  }
}
