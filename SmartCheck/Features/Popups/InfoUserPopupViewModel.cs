/*
 * View model for a user-info popup that shows the app version and the user's checklist profile
 * name and offers a confirmed logout. The constructor records version tracking, sets the version,
 * builds the logout command and starts the profile lookup without awaiting it, so the profile name
 * appears later through property-change notification.
 */
using System;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using Rg.Plugins.Popup.Services;
using SmartCheck.Base;
using SmartCheck.Common;
using SmartCheck.Localization;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.DOs;
using SmartCheck.Services.Login;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SmartCheck.Features.Popups
{
    public class InfoUserPopupViewModel : BaseTemplateViewModel
    {
        private string appVersion;
        private string userProfile;


        public string AppVersion
        {
            get => appVersion;
            // The setter adds a "v" prefix, so assigning "1.2" stores "v1.2".
            set => SetProperty(ref appVersion, "v" + value);
        }

        public string UserProfile
        {
            get => userProfile;
            set => SetProperty(ref userProfile, value);
        }

        public InfoUserPopupViewModel()
        {
			VersionTracking.Track();
			AppVersion = VersionTracking.CurrentVersion;
			LogOutCommand = new AsyncCommand(LogOut);
			SetProfileData();
        }

        private async void SetProfileData()
        {
			try
			{
				// If any link in the chain before the indexer is null, null is passed as the UID;
				// an exception leaves UserProfile unset and is only logged.
				DO_Profile_ChecklistServer Profile = await DAO_ProfileChecklistServer.GetProfileUserByUID(GlobalKeys.UserAuth?.UserAuthServicios?.Services?.Checklist?.Profiles[0]);
				UserProfile = Profile?.ProfileName;
			}
			catch (Exception ex)
			{
				Console.WriteLine(value: "Error controlado en InfoUserPopupViewModel/SetProfileData: mensaje: " + ex.Message + ", StackTrace: " + ex.StackTrace);
			}
        }

        public AsyncCommand LogOutCommand { get; set; }

        public async Task LogOut()
        {
			// IsBusy stops repeated taps from opening a second dialog; it is cleared after the
			// dialog whether the user accepts or cancels.
			if (!IsBusy)
			{
				IsBusy = true;
				if (await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Logout"), "", AppResources.ResourceManager.GetString("txt_Accept"), AppResources.ResourceManager.GetString("txt_Cancel")))
				{
					// On acceptance the popup is closed first, then the login session is closed.
					await PopupNavigation.Instance.PopAsync(true);
					await LoginHelper.CloseSessionLogin();
				}
				IsBusy = false;
			}
		}
    }
}
