/*
 * Hosts the app's side menu as a shell and drives its navigation. The constructor sizes the menu,
 * picks a logo for the current environment, subscribes to shared menu-selection and online-mode
 * streams, and sets the initial mode icon. A menu selection closes any open report or action view
 * through shared subjects, then routes by matching the selected label against localized resource
 * strings. Every navigation records where it came from and tells listeners which menu content to
 * show. Re-navigating to the current location is cancelled and turned into a list-refresh signal,
 * and the back button maps each route to a parent route.
 */
using System;
using FFImageLoading.Forms;
using SmartCheck.Common;
using SmartCheck.Controls;
using SmartCheck.Features.DocumentsPopup;
using SmartCheck.Localization;
using SmartCheck.Services.QR_Reader;
using Xamarin.Forms;

namespace SmartCheck.Features
{
    public partial class AppShellAux : CustomShell
    {
        /// <summary>
        /// Both subscriptions are disposed only in OnSelectedMenuItem, when a selection reaches a
        /// shell that is no longer the main page.
        /// </summary>
        private IDisposable onOnlineModeSync;

        private IDisposable selectedItemSubscription;

        public AppShellAux()
        {
            InitializeComponent();

            // Width resolves to the property declared below, not the element's layout width, and
            // is read once here; a 600-unit main page gives 0.66 * 600 = 396.
            Width = 0.66 * Application.Current.MainPage.Width;

            // Binding to itself lets the XAML reach members such as Width.
            BindingContext = this;

            // PRO gets the plain white logo, PRE the pre logo, and any other environment the dev
            // logo.
            imgLogoLateralMenu.Source = AppSettings.CurrentEnviroment == AppSettings.Enviroment.PRO ?
                ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.SmartCheck_White.png") : 
                AppSettings.CurrentEnviroment == AppSettings.Enviroment.PRE ? 
                ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.SmartCheck_pre_White.png"):
                ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.SmartCheck_dev_White.png");
            selectedItemSubscription = Shared.Instance.OnSelectedItemCompleted.Subscribe(OnSelectedMenuItem);
            onOnlineModeSync = Shared.Instance.OnOnlineModeSync_Observ.Subscribe(UpdateModeIcon);
            // Only the starting icon is set here; later changes arrive through UpdateModeIcon.
            if (GlobalKeys.Online)
            {
                imgMode.Source = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.onlineModeIcon.png");
            }
            else
            {
                imgMode.Source = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.offlineModeIcon.png");
            }
        }

        public double Width { get; set; }

        async void OnSelectedMenuItem(Tuple<string, string> selectedValues)
        {
            // The shared stream outlives this shell, so a shell left over from a closed session
            // drops both subscriptions and ignores the selection.
            if (Application.Current.MainPage != this) //Shell de una sesión ya cerrada
            {
                selectedItemSubscription.Dispose();
                onOnlineModeSync.Dispose();
                return;
            }
            // Open report and action views are told to close before any route change.
            Shared.Instance.OnCloseReport_Subject.OnNext(true);
            Shared.Instance.OnCloseAction_Subject.OnNext(true);

            // Only Item2 is used, and it is compared with the localized string for the current
            // culture, so the menu labels must come from the same resource keys.
            if (selectedValues.Item2.Equals(AppResources.ResourceManager.GetString("txt_InProgress")))
            {
                await Shell.Current.GoToAsync("//ContentApp/ListChecklistEnCurso/EnCurso", false);
            }
            else if (selectedValues.Item2.Equals(AppResources.ResourceManager.GetString("txt_Templates")))
            {
                await Shell.Current.GoToAsync("//ContentApp/ListChecklistPlantillas/Plantillas", false);
            }
            else if (selectedValues.Item2.Equals(AppResources.ResourceManager.GetString("txt_Periodic")))
            {
                await Shell.Current.GoToAsync("//ContentApp/ListChecklistPeriodicos/Periodicos", false);
            }
            else if (selectedValues.Item2.Equals(AppResources.ResourceManager.GetString("txt_Sended")))
            {
                await Shell.Current.GoToAsync("//ContentApp/ListChecklistEnviados/Enviados", false);
            }
            else if (selectedValues.Item2.Equals(AppResources.ResourceManager.GetString("txt_Start")))
            {
                await Shell.Current.GoToAsync("//ContentApp/ZonesListTab/ZonesList", false);
            }
            else if (selectedValues.Item2.Equals(AppResources.ResourceManager.GetString("txt_Actions")))
            {
                await Shell.Current.GoToAsync("//ContentApp/ListActions", false);
            }
            else if (selectedValues.Item2.Equals(AppResources.ResourceManager.GetString("QR")) && !Shared.Instance.isScanning)
            {
                Shared.Instance.isScanning = true;
                await QR_Reader_Template.Load_TemplateFromQR();
                Shared.Instance.isScanning = false;
            }

            // The flyout is closed in every case, including a label that matched nothing, and only
            // after any awaited navigation or scan has finished.
            Shell.Current.FlyoutIsPresented = false;
        }

        #region Navigation
        protected override void OnNavigating(ShellNavigatingEventArgs args)
        {
            // Current is null on the shell's first navigation, so nothing is recorded then.
            if (args.Current != null)
            {
                Shared.Instance.LastPathToBack = args.Current.Location.OriginalString;
            }

            // Both helpers run before the base call, and ControlReloadPage may cancel the
            // navigation.
            ControlMenuContentToShow(args);
            ControlReloadPage(args);

            base.OnNavigating(args);
        }

        void ControlMenuContentToShow(ShellNavigatingEventArgs args)
        {
            // The four checklist list routes select ContentZone; any target other than these and
            // the zones list emits nothing.
            if (args.Target.Location.OriginalString.Equals("//ContentApp/ListChecklistEnCurso/EnCurso") ||
                args.Target.Location.OriginalString.Equals("//ContentApp/ListChecklistPlantillas/Plantillas") ||
                args.Target.Location.OriginalString.Equals("//ContentApp/ListChecklistPeriodicos/Periodicos") ||
                args.Target.Location.OriginalString.Equals("//ContentApp/ListChecklistEnviados/Enviados"))
            {
                Shared.Instance.OnTypeContentSubject.OnNext(Shared.OnTypeContent.ContentZone);
            }
            else if (args.Target.Location.OriginalString.Equals("//ContentApp/ZonesListTab/ZonesList") && args.Current != null)
            {
                Shared.Instance.OnTypeContentSubject.OnNext(Shared.OnTypeContent.ZoneList);
            }
        }

        void ControlReloadPage(ShellNavigatingEventArgs args)
        {
            // A navigation whose target is the current location, with an Unknown source, is
            // cancelled instead of reloading the page.
            if (args.Source == ShellNavigationSource.Unknown && args.Current != null
                && args.Current.Location.Equals(args.Target.Location))
            {
                args.Cancel();

                // Example: on the EnCurso route, a repeated navigation to it is cancelled and
                // "EnCurso" is emitted so that list refreshes in place; routes outside these four
                // are only cancelled.
                if (CurrentState.Location.OriginalString.Equals("//ContentApp/ListChecklistEnCurso/EnCurso"))
                {
                    Shared.Instance.OnMenuListChangedSubject.OnNext("EnCurso");
                }
                else if (CurrentState.Location.OriginalString.Equals("//ContentApp/ListChecklistPlantillas/Plantillas"))
                {
                    Shared.Instance.OnMenuListChangedSubject.OnNext("Plantillas");
                }
                else if (CurrentState.Location.OriginalString.Equals("//ContentApp/ListChecklistPeriodicos/Periodicos"))
                {
                    Shared.Instance.OnMenuListChangedSubject.OnNext("Periodicos");
                }
                else if (CurrentState.Location.OriginalString.Equals("//ContentApp/ListChecklistEnviados/Enviados"))
                {
                    Shared.Instance.OnMenuListChangedSubject.OnNext("Enviados");
                }
            }
        }
        #endregion

        #region Back Button
        /// <summary>
        /// Manage de behavior the the back button (going to lateral bar)
        /// </summary>
        /// <returns>true (go to back) / false (go to lateral bar)</returns>
        protected override bool OnBackButtonPressed()
        {
            bool isBack = false;
            string currentPage = Shell.Current.CurrentState.Location.OriginalString;

            // Report views are told to close except on routes containing "Action"; action views
            // are told to close on every back press.
            if (!currentPage.Contains("Action"))
            {
                Shared.Instance.OnCloseReport_Subject.OnNext(true);
            }

            Shared.Instance.OnCloseAction_Subject.OnNext(true);

            // On the zones list the press is consumed with no navigation.
            if (currentPage.Contains("ZonesList"))
            {
                isBack = true;
            }
            else if (currentPage.Contains("EnCurso") || 
                     currentPage.Contains("Plantillas") || 
                     currentPage.Contains("Periodicos") || 
                     currentPage.Contains("Enviados"))
            {
                isBack = true;
                ShellNavigateTo("//ContentApp/ZonesListTab/ZonesList");
            }
            else if (currentPage.Contains("TemplateChecklist"))
            {
                isBack = true;
                ShellNavigateTo("//ContentApp/ListChecklistEnCurso/EnCurso");
            }
            else if (currentPage.Contains("ListActions"))
            {
                isBack = true;
                ShellNavigateTo("//ContentApp/ZonesListTab/ZonesList");
            }
            else if (currentPage.Contains("Action"))
            {
                isBack = true;
                // FromTemplate picks the return route: the document-action delegate is called with
                // true and the template checklist is reopened, otherwise the action list is shown.
                if (Shared.Instance.FromTemplate)
                {
                    Shared.Instance.OnOpenDocumentActionDelegate?.Invoke(true);
                    ShellNavigateTo("//ContentApp/ChecklistTemplates/TemplateChecklist");
                }
                else if (!Shared.Instance.FromTemplate)
                {
                    ShellNavigateTo("//ContentApp/ListActions");
                }
            }

            // Routes matching no branch return false and leave the press to the default handling.
            return isBack;
        }

        /// <summary>
        /// Navigate to a shell path with manage of error controller
        /// </summary>
        /// <param name="path">Path that shell must be navigate and will be controlled on error value</param>
        async void ShellNavigateTo(string path)
        {
            try
            {
                await Shell.Current.GoToAsync(path, false);
            }
            catch(Exception ex)
            {
                Console.WriteLine($"Error navigating to {path}\nerror: {ex.Message}");
                await Shell.Current.GoToAsync("//ContentApp/ZonesListTab/ZonesList", false);
            }
        }
        #endregion

        /// <summary>
        /// Receives values from OnOnlineModeSync_Observ and uses the same two icons the constructor
        /// chooses between.
        /// </summary>
        void UpdateModeIcon(bool onlineMode)
        {
            if (onlineMode)
            {
                imgMode.Source = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.onlineModeIcon.png");
            }
            else
            {
                imgMode.Source = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.offlineModeIcon.png");
            }
        }
    }
}
