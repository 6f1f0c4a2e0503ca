/*
 * Declares what a login strategy provides: building the login JSON from user and password, judging
 * the server's raw answer, reporting success or a typed failure, checking credentials against a
 * saved login, and reading or deleting the last saved login. LoginTypes is a separate enum in the
 * Control namespace.
 */
using System;
using System.Threading.Tasks;

namespace weldeLix.Services.Login
{
  /// <summary>
  /// A login strategy (LoginConfig) as LoginManager and the login pages use it
  /// </summary>
  public interface ILoginConfig
  {
    string LoginFile { get; }
    SavedLogin UserLogged { get; set; }
    string GetLoginJson(string loginUser, string password);
    Task<(bool valid, string errorMessage)> CheckServerLoginResponse(string result);
    Task LoginExecutionOK();
    /// <summary>
    /// The error text defaults to null, so a caller may report only the error type.
    /// </summary>
    void LoginExecutionError(LoginManager.LoginErrorType loginErrorType, string error = null);
    Task<(LoginManager.LoginCheckResult validity, SavedLogin login)> CheckLogin(string user, string password, TimeSpan? savedLoginTimeValidity = null);
    Task<SavedLogin> GetLastLogin();
    void DeleteSavedLogin();
  }
}

namespace weldeLix.Services.Login.Control
{
  public enum LoginTypes
  {
    Custom,
    Ralsaren,
    Servicios,
    D_Services,
    Online,
  }
}
