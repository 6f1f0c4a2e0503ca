/*
 * Lets the user set a report's related element, typed or read from a QR code, and hands the result
 * back to the caller through an awaitable task. ReportRelated starts the exchange by keeping the
 * original value and returning a task. SaveData completes that task with the current value, and
 * CerrarPopup completes it with the original one. During a QR read the popup is popped and
 * remembered, and OpenPopup is stored in Shared.Instance.OnNestedReportDelegate so it can push the
 * popup back.
 */
using System;
using SmartCheck.Models.DOs;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using AsyncAwaitBestPractices.MVVM;
using Rg.Plugins.Popup.Pages;
using SmartCheck.Base;
using SmartCheck.Common;
using System.Reactive.Subjects;
using System.Reactive;
using SmartCheck.Services.QR_Reader;

namespace SmartCheck.Features.Popups
{
    public class NestedReportPopUpViewModel : BaseTemplateViewModel
    {
        /// <summary>
        /// Stays null until ReportRelated runs, so SaveData and CerrarPopup complete nothing before
        /// then. TrySetResult lets only the first of the two completions count.
        /// </summary>
        private TaskCompletionSource<string> taskCompletionSource;
        private PopupPage currentPopup;
        private string reportRelatedElement;
        private string previousRelatedElement;
        private bool isOpen;
        public NestedReportPopUpViewModel()
        {
            ReadQRCommand = new AsyncCommand(ReadQR);
            SaveCommand = new AsyncCommand(SaveData);
            IsOpen = true;
        }
        public string ReportRelatedElement { get => reportRelatedElement; set => SetProperty(ref reportRelatedElement, value); }
        public bool IsOpen { get => isOpen; set => SetProperty(ref isOpen, value); }
        public IAsyncCommand ReadQRCommand { get; set; }
        protected async Task ReadQR()
        {
            if (!QR_Reader.IsScanningQR())
            {

                // The top popup is captured before popping so that OpenPopup can later push back
                // the same instance.
                currentPopup = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault();

                Shared.Instance.OnNestedReportDelegate = OpenPopup;

                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);

                var r = await QR_Reader.ReadQR(QR_Reader.QRTypesToRead.Any);

                // Only a Correct result with non-empty text replaces the value; errors show an
                // alert and any other result leaves the existing text unchanged.
                if (r.Item1 == QR_Reader.QRResultRead.Correct && !string.IsNullOrEmpty(r.Item2))
                {
                    ReportRelatedElement = r.Item2;
                }
                else if (r.Item1 == QR_Reader.QRResultRead.ErrorNoCameraPermission) QR_Reader.DisplayAlertErrorQR_NoPermissions();
                else if (r.Item1 == QR_Reader.QRResultRead.Error) QR_Reader.DisplayAlertErrorOnReadingQR();
            }
        }
        public Task<string> ReportRelated(DO_Report report)
        {
            // The original value is kept separately so that closing without saving returns it
            // unchanged. A null report gives null for both fields.
            ReportRelatedElement = previousRelatedElement = report?.ReportRelatedElement;
            taskCompletionSource = new TaskCompletionSource<string>();
            return taskCompletionSource.Task;
        }
        public IAsyncCommand SaveCommand { get; set; }
        protected async Task SaveData()
        {
            try
            {
                taskCompletionSource?.TrySetResult(ReportRelatedElement);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        public void OpenPopup()
        {
            if (currentPopup != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(currentPopup, true).ConfigureAwait(false);
                    // Clearing the field after the push makes a repeated call do nothing.
                    currentPopup = null;
                });
            }
        }
        public bool CerrarPopup()
        {
            Shared.Instance.IsBusyFromReportActions = false;
            // Closing returns the value from before editing, discarding any typed or scanned text.
            taskCompletionSource?.TrySetResult(previousRelatedElement);
            // The close is not awaited, and a failure is only written to the console.
            _ = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true)
                .ContinueWith(t => Console.WriteLine(t.Exception?.Message), TaskContinuationOptions.OnlyOnFaulted);
            return base.IsBusy;
        }
    }
}
