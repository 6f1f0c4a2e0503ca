using weldeLix.Services.FileStorage;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace weldeLix.Services.Login
{
  /// <summary>
  /// Default-implemented members rely on ParsedServerResponse and LoginCheckValidityProperty, so
  /// implementers must keep both settable.
  /// </summary>
  public interface ILoginConfigTyped<K, U> where U : SavedLogin
  {
    public delegate Task<(bool valid, string errorMessage)> LoginCheckValidity(K loginParsedData);
    public delegate void LoginError(LoginManager.LoginErrorType inetIssues, string error = null);
    public delegate void LoginOK(SavedLogin loginData);

    public LoginOK LoginOKProperty { get; set; }
    public LoginError LoginErrorProperty { get; set; }
    public LoginCheckValidity LoginCheckValidityProperty { get; set; }
    public K ParsedServerResponse { get; set; }

    public U GetDataToSave(K loginData);

    /// <summary>
    /// Generate the Json to send to server
    /// </summary>
    /// <param name="user">The User</param>
    /// <param name="password">The Password</param>
    /// <returns>The Json to send to the server</returns>
    public string GetJsonToSend(string user, string pass);

    /// <summary>
    /// <para>Get the Login Json sent to the server for request action</para>
    /// <para>Uses GetJsonToSend to get the json to use</para>
    /// </summary>
    /// <param name="loginUser">The User</param>
    /// <param name="password">The Password</param>
    /// <returns>The Json to send to the server</returns>
    public string GetLoginJson(string loginUser, string password);

    /// <summary>
    /// <p>Checks the login response from server, you should use this method on the LoginRequest
    /// ProcessOk function, and return its value</p>
    /// </summary>
    /// <param name="result">Server Request result</param>
    /// <returns>TRUE if parse OK and login OK, False if any fails</returns>
    public async Task<(bool valid, string errorMessage)> CheckServerLoginResponse(string result)
    {
      // The catch also covers the validity delegate, so an exception thrown there is reported as
      // "Unable to parse response".
      try
      {
        // The property is only assigned when deserialization succeeds; on failure it keeps its
        // previous value.
        this.ParsedServerResponse = (K)JsonConvert.DeserializeObject(result, typeof(K));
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
    public async Task<(bool isValid, string errorMessage)> CheckUserValidity()
    {
      // With no delegate set, every response is rejected rather than accepted.
      if (LoginCheckValidityProperty != null)
      {
        // The delegate receives ParsedServerResponse as currently stored, which may be null.
        return await LoginCheckValidityProperty.Invoke(ParsedServerResponse);
      }
      return (false, "No LoginCheckValidity function set");
    }
  }
}
