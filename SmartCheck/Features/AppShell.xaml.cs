/*
 * Acts as the app's navigation shell: it picks the side-menu logo for the current environment and
 * listens on two observables of the shared `Shared.Instance` singleton, one for menu selections
 * and one for online/offline mode. Menu selections become fixed shell routes. `OnNavigating`
 * records the previous location, publishes which content type the menu should show, and turns a
 * navigation to the current location into a list-refresh message. The hardware back button is
 * mapped to explicit routes instead of the navigation stack. Both subscriptions are disposed only
 * when a selection reaches a shell that is no longer the main page.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using SmartCheck.Common;
using SmartCheck.Controls;
using SmartCheck.Features.DocumentsPopup;
using SmartCheck.Services.QR_Reader;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Tab = Xamarin.Forms.Tab;

namespace SmartCheck.Features
{
    public partial class AppShell : CustomShell
    {
        /// <summary>
        /// Kept as fields so that `OnSelectedMenuItem` can dispose both subscriptions once this
        /// shell is stale.
        /// </summary>
        private IDisposable selectedItemSubscription;
        private IDisposable onOnlineModeSync;

        public AppShell()
        {
            InitializeComponent();
            BindingContext = this;

            // Any environment value other than PRO or PRE falls through to the dev logo.
            imgLogoLateralMenu.Source = ImageResourceExtension.GetStreamForResource(AppSettings.CurrentEnviroment == AppSettings.Enviroment.PRO ? "SmartCheck.Resources.Images.SmartCheck_White.png" :
                AppSettings.CurrentEnviroment == AppSettings.Enviroment.PRE ? "SmartCheck.Resources.Images.SmartCheck_pre_White.png" : "SmartCheck.Resources.Images.SmartCheck_dev_White.png");

            // Only `Item2` of each emitted tuple is read by the handler.
            selectedItemSubscription = Shared.Instance.OnSelectedItemCompleted.Subscribe(OnSelectedMenuItem);

            onOnlineModeSync = Shared.Instance.OnOnlineModeSync_Observ.Subscribe(UpdateModeIcon);

            // Sets the icon from the current mode when the shell is built; later changes arrive
            // through `UpdateModeIcon`.
            if(GlobalKeys.Online)
                imgMode.Source = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.onlineModeIcon.png");
            else
                imgMode.Source = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.offlineModeIcon.png");
        }
                
        /// <summary>
        /// Matches `Item2` against localized resource strings, so a selection is recognized only if
        /// its text matches the resource for the current culture. Text that matches no branch only
        /// closes the flyout.
        /// </summary>
        private async void OnSelectedMenuItem(Tuple<string, string> selectedValues)
        {
            // The singleton's subjects can still deliver selections after a session ends, so a
            // shell that is no longer `MainPage` unsubscribes and ignores the selection.
            if (Application.Current.MainPage != this) //Shell de una sesión ya cerrada
            {
                selectedItemSubscription.Dispose();
                onOnlineModeSync.Dispose();
                return;
            }
            // Any open report and action views are told to close before the new route is shown.
            Shared.Instance.OnCloseReport_Subject.OnNext(true);
            Shared.Instance.OnCloseAction_Subject.OnNext(true);

            if (selectedValues.Item2.Equals(Localization.AppResources.ResourceManager.GetString("txt_InProgress")))
            {
                await Shell.Current.GoToAsync("//ContentApp/ListChecklistEnCurso/EnCurso", false);
            }
            else if (selectedValues.Item2.Equals(Localization.AppResources.ResourceManager.GetString("txt_Templates")))
            {
                await Shell.Current.GoToAsync("//ContentApp/ListChecklistPlantillas/Plantillas", false);
            }
            else if (selectedValues.Item2.Equals(Localization.AppResources.ResourceManager.GetString("txt_Periodic")))
            {
                await Shell.Current.GoToAsync("//ContentApp/ListChecklistPeriodicos/Periodicos", false);
            }
            else if (selectedValues.Item2.Equals(Localization.AppResources.ResourceManager.GetString("txt_Sended")))
            {
                await Shell.Current.GoToAsync("//ContentApp/ListChecklistEnviados/Enviados", false);
            }
            else if (selectedValues.Item2.Equals(Localization.AppResources.ResourceManager.GetString("txt_Start")))
            {
                await Shell.Current.GoToAsync("//ContentApp/ZonesListTab/ZonesList", false);
            }
            else if (selectedValues.Item2.Equals(Localization.AppResources.ResourceManager.GetString("txt_Actions")))
            {
                await Shell.Current.GoToAsync("//ContentApp/ListActions", false);
            }
            else if (selectedValues.Item2.Equals(Localization.AppResources.ResourceManager.GetString("QR")) && !Shared.Instance.isScanning)
            {
                Shared.Instance.isScanning = true;
                await QR_Reader_Template.Load_TemplateFromQR();
                Shared.Instance.isScanning = false;
            }

            // Runs after every handled selection, including the QR scan once it finishes.
            Shell.Current.FlyoutIsPresented = false;
        }

        /// <summary>
        /// The current location is saved before the target is handled, so `LastPathToBack` holds
        /// the page being left. On the first navigation `Current` is null and the previous value is
        /// kept.
        /// </summary>
        protected override void OnNavigating(ShellNavigatingEventArgs args)
        {
            if (args.Current != null)
            {
                Shared.Instance.LastPathToBack = args.Current.Location.OriginalString;
            }

            // Menu content is published before the reload check, so a navigation cancelled in
            // `ControlReloadPage` still emits its content type.
            ControlMenuContentToShow(args);
            ControlReloadPage(args);
            base.OnNavigating(args);
        }

        private void ControlMenuContentToShow(ShellNavigatingEventArgs args)
        {
            // The four checklist list routes all share the `ContentZone` menu content.
            if (args.Target.Location.OriginalString.Equals("//ContentApp/ListChecklistEnCurso/EnCurso") || args.Target.Location.OriginalString.Equals("//ContentApp/ListChecklistPlantillas/Plantillas") ||
                args.Target.Location.OriginalString.Equals("//ContentApp/ListChecklistPeriodicos/Periodicos") || args.Target.Location.OriginalString.Equals("//ContentApp/ListChecklistEnviados/Enviados"))
            {
                Shared.Instance.OnTypeContentSubject.OnNext(Shared.OnTypeContent.ContentZone);
            }
            else if (args.Target.Location.OriginalString.Equals("//ContentApp/ZonesListTab/ZonesList"))
            {
                // With no current location (the first navigation into the shell), the zone list
                // content is not published.
                if (args.Current != null)
                {
                    Shared.Instance.OnTypeContentSubject.OnNext(Shared.OnTypeContent.ZoneList);
                }
            }
        }

        /// <summary>
        /// A navigation with an Unknown source whose target equals the current location is
        /// cancelled. Instead, the matching list name is sent on `OnMenuListChangedSubject`. For
        /// example, targeting `.../EnCurso` while already on it cancels the navigation and emits
        /// "EnCurso". Other routes are cancelled with no message.
        /// </summary>
        private void ControlReloadPage(ShellNavigatingEventArgs args)
        {
            if (args.Source == ShellNavigationSource.Unknown && args.Current != null && args.Current.Location.Equals(args.Target.Location))
            {
                args.Cancel();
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

        /// <summary>
        /// Returning true consumes the back press; false leaves it to the default behaviour.
        /// Locations are tested by substring, so branch order matters: "ListActions" also contains
        /// "Action" and must be checked before the generic Action branch.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            bool enabledBackButton = false;
            string currentShellItemLocation = Shell.Current.CurrentState.Location.OriginalString;

            // Any location containing "Action", including `ListActions`, keeps its report open;
            // the action view is closed in every case.
            if (!currentShellItemLocation.Contains("Action"))
            {
                Shared.Instance.OnCloseReport_Subject.OnNext(true);
            }

            Shared.Instance.OnCloseAction_Subject.OnNext(true);

            // On the zone list the press is consumed without navigating, so back does nothing
            // there.
            if (currentShellItemLocation.Contains("ZonesList"))
            {
                enabledBackButton = true;
            }
            else if (currentShellItemLocation.Contains("EnCurso") || currentShellItemLocation.Contains("Plantillas") ||
                currentShellItemLocation.Contains("Periodicos") || currentShellItemLocation.Contains("Enviados"))
            {
                enabledBackButton = true;
                ShellNavigateTo("//ContentApp/ZonesListTab/ZonesList");
            }
            else if (currentShellItemLocation.Contains("TemplateChecklist"))
            {
                enabledBackButton = true;
                ShellNavigateTo("//ContentApp/ListChecklistEnCurso/EnCurso");
            }
            else if (currentShellItemLocation.Contains("ListActions"))
            {
                enabledBackButton = true;
                ShellNavigateTo("//ContentApp/ZonesListTab/ZonesList");
            }
            else if (currentShellItemLocation.Contains("Action")) //Si retorno desde la pantalla de acciones hacia la pantalla anterior
            {
                enabledBackButton = true;

                // `FromTemplate` decides whether leaving an action goes back to the template
                // checklist, after signalling the document-action delegate, or to the actions
                // list.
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

            return enabledBackButton;
        }

        /// <summary>
        /// The method is async void, so callers continue without waiting. If navigation throws, the
        /// error is written to the console and the zone list route is tried instead.
        /// </summary>
        private async void ShellNavigateTo(string path)
        {
            try
            {
                await Shell.Current.GoToAsync(path, false);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Error navigating to {path}\nerror: {ex.Message}");
                await Shell.Current.GoToAsync("//ContentApp/ZonesListTab/ZonesList", false);
            }
        }

        /// <summary>
        /// Uses the same two image resources as the constructor, so the icon stays in step with
        /// each mode change that is pushed.
        /// </summary>
        private void UpdateModeIcon(bool onlineMode)
        {
            if (onlineMode)
                imgMode.Source = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.onlineModeIcon.png");
            else
                imgMode.Source = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.offlineModeIcon.png");
        }
    }
}
