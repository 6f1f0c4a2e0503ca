/*
 * Reacts to expired-JWT notifications from the request manager by showing a one-time alert and
 * then closing the session. Subscribing resets IsExpiredSession and keeps the subscription handle
 * so that unsubscribing can dispose it. Once the flag is set, later notifications do nothing until
 * the next subscribe.
 */
using System;
using System.Reactive;
using weldeLix.Models.Requests;
using weldeLix.Services.Login.LoginServicios;
using weldeLix.Services.WebRequests;
using SmartCheck.Common;
using SmartCheck.Services.Login;
using Xamarin.Forms;
using SmartCheck.Localization;

namespace SmartCheck.Services.ExpiredToken
{
    public static class ExpiredTokenService
    {
        public static bool IsExpiredSession;
        private static IDisposable expiredEvent;

        public static void SubscribeToExpiredEvent(bool subscribe)
        {
            if (subscribe)
            {
                IsExpiredSession = false;
                expiredEvent = RequestManager.Instance.OnExpiredTokenJWT.Subscribe(OnExpiredToken);
            }
            else
            {
                expiredEvent.Dispose();
            }
        }

        private static void OnExpiredToken(IWebRequestData requestExecuted)
        {
            // DisplayAlert and the logout navigation touch the UI, so both run on the main thread,
            // and the flag is checked and set inside that queued callback.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!IsExpiredSession)
                {
                    // The flag is set before awaiting the alert, so a queued notification that
                    // runs while the alert is open finds it true and is ignored.
                    IsExpiredSession = true;
                    await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_ExpiredSession, AppResources.txt_Accept);
                    await LoginHelper.CloseSessionLogin();
                }
            });
        }
    }
}
