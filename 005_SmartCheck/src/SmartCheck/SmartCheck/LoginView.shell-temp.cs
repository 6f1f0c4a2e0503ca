/* TEMP (shell branch) until the head branch brings LoginView (LoginHelper.CloseSessionLogin shows it) */
namespace SmartCheck.Features.Login { public class LoginView : Xamarin.Forms.ContentPage { } }
