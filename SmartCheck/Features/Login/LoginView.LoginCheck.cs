using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using System.Reactive.Linq;

using SmartCheck.Services.Login;
using SmartCheck.Helpers;
using Rg.Plugins.Popup.Extensions;
using FFImageLoading;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using NCrontab;

using weldeLix.Services;
using weldeLix.Services.Login;
using weldeLix.Services.Login.Control;
using weldeLix.Models.DOs;
using ZXing;
using weldeLix.Services.Login.LoginServicios;
using static weldeLix.Services.Login.LoginManager;

namespace SmartCheck.Features.Login
{
    public partial class LoginView : ContentPage
    {
        public static readonly BindableProperty LoginCheckServiciosProperty =
            BindableProperty.Create(nameof(LoginCheckServicios), typeof(Func<DO_UserAuthServicios, Task<(bool areValidCredentials, string errorMessage)>>), typeof(LoginView), null, BindingMode.TwoWay);

        public static readonly BindableProperty OnLoginOkProperty =
            BindableProperty.Create(nameof(OnLoginOk), typeof(Action<SavedLoginServicios_Mod>), typeof(LoginView), null, BindingMode.TwoWay);

        public static readonly BindableProperty LoginValidityDaysProperty =
      BindableProperty.Create(nameof(LoginValidityDays), typeof(int), typeof(LoginView), -1, BindingMode.TwoWay);

        public static readonly BindableProperty LoginTypeProperty =
            BindableProperty.Create(nameof(LoginType), typeof(LoginTypes), typeof(LoginView), LoginTypes.Online, BindingMode.TwoWay);

        /// <summary>
        /// Compara el usuario y la contraseña con el último login guardado, que vale durante savedLoginTimeValidity.
        /// </summary>
        public async Task<(LoginCheckResult loginResult, SavedLoginServicios_Mod savedLogin)> CheckLogin(string user, string password, TimeSpan? savedLoginTimeValidity = null)
        {
            var lastLogin = await LoginHelper.GetLastLogin();

            if (string.IsNullOrWhiteSpace(lastLogin.User))
                return (LoginCheckResult.NEED_LOGIN, null);
            else if (lastLogin.User != user)
                return (LoginCheckResult.USER_NOT_FOUND, null);
            else if (lastLogin.Pass != password)
                return (LoginCheckResult.PASS_INCORRECT, null);
            else if (savedLoginTimeValidity != null && DateTime.Now - lastLogin.Date > savedLoginTimeValidity.Value)
                return (LoginCheckResult.LOGIN_EXPIRED, null);
            else
                return (LoginCheckResult.OK, lastLogin);
        }

#if LOGINVIEW_2_COPY // The page's own copy (LoginView.xaml.cs) of these checks is built; this one stays out.
        public async Task<(LoginCheckResult loginResult, SavedLoginServicios_Mod savedLogin)> CheckLoginServicios(string user, string password)
        {
            var lastLogin = await LoginHelper.GetLastLogin();

            if (string.IsNullOrWhiteSpace(lastLogin.User))
                return (LoginCheckResult.AreUninitialized, null);
            else if (lastLogin.User.Equals(user) && lastLogin.Pass.Equals(password))
                return (LoginCheckResult.AreValid, lastLogin);
            else if (lastLogin.User != user)
                return (LoginCheckResult.FailedUser, null);
            else if (lastLogin.Pass != password)
                return (LoginCheckResult.FailedPassword, null);
            else
                return (LoginCheckResult.AreValid, lastLogin);
        }

        internal async Task<(LoginCheckResult loginResult, SavedLoginServicios_Mod savedLogin)> CheckOfflineLogin()
        {
            checkedOfflineLogin = true;
            var cleanUser = _RegexReplaceWhite.Replace(userEntry.Text ?? "", "");
            var password = passEntry.Text ?? "";

            var res = await CheckLogin(cleanUser, password);

            return res;
        }
#endif
    }
}
