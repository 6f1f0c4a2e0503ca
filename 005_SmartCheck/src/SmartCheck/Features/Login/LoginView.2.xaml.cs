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
using SmartCheck.Features.Saving;
using Xamarin.Essentials;
using System.Windows;
using NCrontab;
using SmartCheck.Features.General;
using System.Security.Policy;

using weldeLix.Services;
using weldeLix.Helpers;
using weldeLix.Services.General;
using weldeLix.Models.General;
using weldeLix.Services.Login;
using weldeLix.Services.Login.ControlMantenimiento;
using weldeLix.Services.Login.Control;
using weldeLix.Services.General.Versiones;
using weldeLix.Models.DOs;
using weldeLix.Services.Login.GeneralLoginFENROTOR;
using weldeLix.Models.DTOs.Maestros;
using ZXing;
using weldeLix.Helpers.Configuration;
using weldeLix.Services.Login.LoginServicios;
using weldeLix.Services.Login.LoginManager;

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
    }
}
