/*
 * Runs a modal ZXing scan and turns it into an awaitable (result, text) pair. ReadQR marks
 * scanning, creates a fresh TaskCompletionSource and starts OpenQRScanner without awaiting it.
 * That method checks camera permission, pushes the scanner page and records what a scan produced
 * in resultReadQR. The task completes only in OnCloseZXingScannerPage, which runs when the page
 * disappears, or directly on permission failure or an exception, and then resets the shared static
 * state. The Display methods show localized alerts for the outcomes.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using SmartCheck.Localization;

namespace SmartCheck.Services.QR_Reader
{
    public static class QR_Reader
    {
        /// <summary>
        /// Outcomes returned by ReadQR alongside the scanned text, which is empty for every outcome
        /// other than a successful read.
        /// </summary>
        public enum QRResultRead
        {
            ErrorNoCameraPermission,
            Error,
            ErrorIsNotSameType,
            Correct,
        }

        /// <summary>
        /// Any accepts every scan; Numeric and Text are checked by CheckTypeContentIsCorrect.
        /// </summary>
        public enum QRTypesToRead
        {
            Numeric,
            Text,
            Any
        }

        private static bool isQRScanning = false;
        private static TaskCompletionSource<(QRResultRead, string)> taskCompletionSource;
        /// <summary>
        /// Holds the outcome between the scan callback and the page close; its default (Correct,
        /// empty) is what a page closed without any scan reports.
        /// </summary>
        private static (QRResultRead, string) resultReadQR = (QRResultRead.Correct, string.Empty);

        /// <summary>
        /// Comprueba si esta escaneando un QR
        /// </summary>
        public static bool IsScanningQR()
        {
            return isQRScanning;
        }

        /// <summary>
        /// Realiza la lectura de un codigo QR y devuelve el resultado asincrono
        /// </summary>
        public async static Task<(QRResultRead, string)> ReadQR(QRTypesToRead typeToRead = QRTypesToRead.Any)
        {
            isQRScanning = true;
            // Created before the scanner opens so OnCloseZXingScannerPage has a source to
            // complete, even on the early permission-failure path.
            taskCompletionSource = new TaskCompletionSource<(QRResultRead, string)>();
            OpenQRScanner(typeToRead);
            return await taskCompletionSource.Task;
        }

        /// <summary>
        /// Funcion que se encarga de abrir el lector QR y procesarlo
        /// </summary>
        private async static void OpenQRScanner(QRTypesToRead typeToRead)
        {
            try
            {
                /* Comprobamos si hay permisos de Camara */
                var hasCameraPermissions = PermissionStatus.Granted;

                var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
                if (status != PermissionStatus.Granted)
                {
                    hasCameraPermissions = await Permissions.RequestAsync<Permissions.Camera>();
                }

                /* Si no hay permisos salimos */
                if (hasCameraPermissions != PermissionStatus.Granted)
                {
                    resultReadQR = (QRResultRead.ErrorNoCameraPermission, string.Empty);
                    // Completes the awaiting task directly, since no scanner page was pushed whose
                    // Disappearing event would do it.
                    OnCloseZXingScannerPage(string.Empty, new EventArgs());
                    return;
                }


                ZXingScannerPage scan;

                /* Si es iOS la pagina se crea con un Footer */
                if (Device.RuntimePlatform == "iOS")
                {
                    var footerGrid = new StackLayout
                    {
                        BackgroundColor = Color.Transparent,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                    };

                    var imageBack = new ImageButton
                    {
                        BackgroundColor = Color.Transparent,
                        Source = ImageSource.FromResource("SmartCheck.Resources.Images.back.png"),
                        HeightRequest = 40,
                        WidthRequest = 40,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Margin = 10,
                    };

                    imageBack.Clicked += OnCancelClicked;
                    footerGrid.Children.Add(imageBack);

                    scan = new ZXingScannerPage(null, footerGrid);
                    // The footer's back button pops the modal through OnCancelClicked, which
                    // raises Disappearing and completes the read; the safe-area setting keeps the
                    // footer inside the iOS safe insets.
                    Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(scan.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
                }
                else /* En Android la pagina se crea sin Footer */
                {
                    scan = new ZXingScannerPage(null, null);
                }

                /* Por defecto desactivamos la lampara */
                scan.HasTorch = false;

                /* Abrimos el lector de QR */
                await Application.Current.MainPage.Navigation.PushModalAsync(scan);

                /* Nos suscribimos a los eventos de cerrar la pagina */
                scan.Disappearing += OnCloseZXingScannerPage;

                /* Una vez leido el analizamos y salimos */
                scan.OnScanResult += async (result) =>
                {
                    // The scan callback is sent to the main thread before it sets the result and
                    // pops the page.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var isContentCorrect = CheckTypeContentIsCorrect(typeToRead, result.Text);
                        // Example: Numeric with "12.5" stores (Correct, "12.5"); with "abc" it
                        // stores (ErrorIsNotSameType, "").
                        if (typeToRead != QRTypesToRead.Any)
                        {
                            if (isContentCorrect)
                            {
                                resultReadQR = (QRResultRead.Correct, result.Text);
                            }
                            else
                            {
                                resultReadQR = (QRResultRead.ErrorIsNotSameType, string.Empty);
                            }
                        }
                        else
                        {
                            resultReadQR = (QRResultRead.Correct, result.Text);
                        }

                        // Popping the modal raises Disappearing, which completes the task with the
                        // value set just above.
                        if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                        {
                            await Application.Current.MainPage.Navigation.PopModalAsync();
                        }
                    });
                };
            }
            catch (Exception ex)
            {
                resultReadQR = (QRResultRead.Error, string.Empty);
                Console.WriteLine($"Error leyendo código QR: {ex.Message}");
                OnCloseZXingScannerPage(string.Empty, new EventArgs());
            }
        }

        private static void OnCancelClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                {
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                }
            });
        }

        private static void OnCloseZXingScannerPage(object sender, EventArgs e)
        {
            // Runs on every close, including a cancel through the back button, and completes any
            // pending task with whatever resultReadQR holds at that moment.
            isQRScanning = false;
            taskCompletionSource?.TrySetResult(resultReadQR);

            /* Si hay delegado lo invocamos */
            if (Common.Shared.Instance.OnNestedReportDelegate != null)
            {
                // The shared delegate is invoked after each close, whatever the outcome.
                Common.Shared.Instance.OnNestedReportDelegate?.Invoke();
            }

            /* Restablecemos variables a su valor por defecto */
            resultReadQR = (QRResultRead.Correct, string.Empty);
            // Reset after completion so the next ReadQR starts from (Correct, empty) and a late
            // Disappearing finds no source to complete.
            taskCompletionSource = null;
        }

        private static bool CheckTypeContentIsCorrect(QRTypesToRead typeToRead, string content)
        {
            bool isCorrect = false;

            switch (typeToRead)
            {
                case QRTypesToRead.Numeric:
                    // float.TryParse uses the current culture; "12.5" passes and "abc" fails.
                    return float.TryParse(content, out float numericValue);
                case QRTypesToRead.Text:
                    return !string.IsNullOrEmpty(content);
            }

            // Reached only for Any, which yields false; the scan callback ignores this value when
            // the type is Any.
            return isCorrect;
        }

        /// <summary>
        /// Método para comunicar el error al Alerta
        /// </summary>
        public static void DisplayAlertErrorOnReadingQR()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_ErrorReadingQR, AppResources.txt_Accept);
            });
        }

        public static void DisplayAlertNoDBOnReadingQR()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_ErrorReadingQRNoDB, AppResources.txt_Accept);
            });
        }

        public static void DisplayAlertErrorQRIsNotSameType(string keyResourceType)
        {
            // keyResourceType is a resource key looked up in AppResources; the found text sits
            // between the two message parts.
            string message = $"{AppResources.txt_ErrorQRTypeIsDifferent1} {AppResources.ResourceManager.GetString(keyResourceType)}{AppResources.txt_ErrorQRTypeIsDifferent2}";

            Device.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, message, AppResources.txt_Accept);
            });
        }

        public static void DisplayAlertErrorQR_NoPermissions()
        {
            // Falls back to an empty message if the resource is null.
            string message = AppResources.txt_androidPermissionCamera ?? "";

            Device.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, message, AppResources.txt_Accept);
            });
        }
    }
}
