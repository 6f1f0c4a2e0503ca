/*
 * Shows a modal signature popup and hands the caller the entered user name with a PNG of the drawn
 * signature. GetSignature pushes the popup and then waits on a task-completion source that only
 * the save or cancel command completes. Cancel completes it with (null, null), while save first
 * checks that a name was entered and the pad is not blank.
 */
using AsyncAwaitBestPractices.MVVM;
using MvvmHelpers;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Xamarin.Forms;
using SmartCheck.Localization;

namespace SmartCheck.Features.Popups
{
    public class SignaturePopUpViewModel : BaseViewModel
    {
        public TaskCompletionSource<(string, MemoryStream)> signatureStream;

        public static async Task<(string, MemoryStream)> GetSignature()
        {
            SignaturePopUpViewModel signatureVM = new SignaturePopUpViewModel();
            SingaturePopUp signaturePopUp = new SingaturePopUp(signatureVM);
            await PopupNavigation.Instance.PushAsync(signaturePopUp);
            // The popup is already on screen here, so this wait lasts until save or cancel sets
            // the result.
            return await signatureVM.signatureStream.Task;
        }

        string userName;

        public SignaturePopUpViewModel()
        {
            signatureStream = new TaskCompletionSource<(string, MemoryStream)>();

            OnSaveClicked = new AsyncCommand<SignaturePadView>(SaveSignature);
            OnCancelClicked = new AsyncCommand(ClosePopUp);
        }

        public string UserName
        {
            get { return userName; }
            set { SetProperty(ref userName, value); }
        }

        public AsyncCommand OnCancelClicked { get; set; }

        async Task ClosePopUp()
        {
            // Both a null field and an already-completed task give a non-true result, so only the
            // first completing tap pops the popup.
            if (signatureStream?.TrySetResult((null, null)) != true) return;
            await PopupNavigation.Instance.PopAsync();
            signatureStream = null;
        }

        public AsyncCommand<SignaturePadView> OnSaveClicked { get; set; }

        async Task SaveSignature(SignaturePadView padView)
        {
            // On invalid input only an alert is shown; the task stays pending and the popup stays
            // open for another try.
            if (string.IsNullOrEmpty(UserName) || padView.IsBlank)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Attention"),
                                                                AppResources.ResourceManager.GetString("txt_ObligatorySignatureFields"),
                                                                AppResources.ResourceManager.GetString("txt_Accept"),
                                                                AppResources.ResourceManager.GetString("txt_Cancel"));
                return;
            }

            Stream stream = await padView.GetImageStreamAsync(SignatureImageFormat.Png, Color.Black, Color.White);
            MemoryStream memoryStream = new MemoryStream();
            // The pad image is copied into memory so the caller gets it after the popup closes.
            stream.CopyTo(memoryStream);

            if (signatureStream?.TrySetResult((UserName, memoryStream)) != true) return;
            await PopupNavigation.Instance.PopAsync();
            // Clearing the field makes any later tap return early at the check above.
            signatureStream = null;
            stream.Close();

        }
    }
}
