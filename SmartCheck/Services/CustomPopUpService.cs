/*
 * Shows a confirmation pop-up through the Rg.Plugins.Popup navigation stack, filling in localized
 * default button texts, and closes the topmost pop-up on request.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SmartCheck.Controls;
using SmartCheck.Models;

namespace SmartCheck.Services
{
    public class CustomPopUpService : ICustomPopUpService
    {
        public async Task OpenPopUpAsync(CustomPopUpInitializeParameters popUpInitializeParameters, Action onAccepted, Action onCancelled = null)
        {
            // If any pop-up is already on the stack, the call returns without showing anything, so
            // at most one opens this way and the given callbacks go unused.
            if(!PopupNavigation.Instance.PopupStack.Count.Equals(0))
            {
                return;
            }

            // The cancel button is enabled only when onCancelled is supplied, and button texts
            // left null fall back to the txt_Accept and txt_Cancel resources.
            var popup = new CustomPopUp
            {
                TitleText = popUpInitializeParameters.Title,
                MessageText = popUpInitializeParameters.Message,
                AcceptedText = popUpInitializeParameters.AcceptedText ??  Localization.AppResources.ResourceManager.GetString("txt_Accept"),
                CancelledText = popUpInitializeParameters.CancelledText ?? Localization.AppResources.ResourceManager.GetString("txt_Cancel"),
                EnableCancelButton = onCancelled != null,

                Accepted = onAccepted,
                Cancelled = onCancelled
            };

            await PopupNavigation.Instance.PushAsync(popup);
        }
        public async Task ClosePopUpAsync()
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
