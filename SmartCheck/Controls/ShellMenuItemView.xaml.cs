/*
 * Runs the Shell flyout menu. It shows a zone list loaded through DAO_Zone, a per-zone section of
 * type-list labels, Home/Actions/QR entries and a user panel with the profile name, last sync
 * date, logout and photo download. Taps are passed to Shared.Instance.InvokeSelectedItem with the
 * tapped zone's label text and an item text. Sync completion and content-type changes arrive
 * through two subscriptions, and both callbacks first call DisposeIfOldShell so the menu of a
 * closed session unsubscribes. After a visibility toggle, ChangeGridRows or UserTapped assigns one
 * of four row-definition arrays to the view model's RowIndex.
 */
using SmartCheck.Common;
using SmartCheck.Controls.ShellControls;
using SmartCheck.Features.Popups;
using SmartCheck.Localization;
using SmartCheck.Models;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.DOs;
using SmartCheck.Services.Animations;
using SmartCheck.Services.Login;
using SmartCheck.Services.Syncronization;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls
{
    [XamlFilePath("Controls/ShellMenuItemView.xaml")]
    public partial class ShellMenuItemView : ContentView
    {
        // Posibles formatos rowDefinitions del menú
        readonly string[] hidden = new string[] { "3", "5", "6", "7", "7", "8", "9"};
        /// <summary>
        /// Each array is a complete RowIndex value. The four cover zone list or labels shown or
        /// hidden, crossed with the user panel shown or hidden, and are chosen in ChangeGridRows
        /// and UserTapped.
        /// </summary>
        readonly string[] userVisibleCollectionHidden = new string[] { "3", "5", "6", "7", "8", "9", "10" };
        readonly string[] collectionVisibleUserHidden = new string[] { "5", "6", "7", "8", "8", "9", "10" };
        readonly string[] collectionVisibleUserVisible = new string[] { "5", "6", "7", "8","9", "10", "11" };

        /// <summary>
        /// Subscription to Shared content-type changes; disposed in DisposeIfOldShell.
        /// </summary>
        IDisposable OnTypeContentMenuToShow;

        IDisposable completedAllSyncProcess;

        /// <summary>
        /// Zone picked in the list. It takes priority over Shared.Instance.ZoneSelected in
        /// SetContentMenu and LabelTapped, and is cleared by BackTapped and Disconnect.
        /// </summary>
        VDO_Zone newZone;

        string selectedTypeList;
        /// <summary>
        /// Label text of the last tapped zone, sent as the first argument of InvokeSelectedItem.
        /// Until a zone is tapped, Home, Actions and QR send an empty string.
        /// </summary>
        string selectedZone = "";

        /// <summary>
        /// The setter raises a property change for each assignment, including reloads after a sync.
        /// </summary>
        public List<VDO_Zone> ZonesList {
            get => zonesList;
            set {
                zonesList = value;
                OnPropertyChanged("ZonesList");
            }
        }
        List<VDO_Zone> zonesList;

        ShellMenuItemViewViewModel viewModel;

        /// <summary>
        /// Cached profile name. Empty means not loaded yet, so UpdateDataFromUI queries it only in
        /// that case; Disconnect empties it again.
        /// </summary>
        string profile = string.Empty;

        /// <summary>
        /// Shell captured at construction; DisposeIfOldShell compares it with the current MainPage
        /// to recognise a menu from an earlier session.
        /// </summary>
        Shell shell = Shell.Current;

        #region Constructor

        public ShellMenuItemView()
        {

            InitializeComponent();
            
            // ChangeGridRows writes RowIndex to this view model, so it must be resolved before any
            // toggle runs.
            viewModel = Resources["MainViewModel"] as ShellMenuItemViewViewModel;

            if (ZonesList == null || ZonesList.Count == 0)
            {
                // Loads data as if a sync had just finished, so the menu is filled before the
                // first sync notification.
                UpdateDataFromUI(true);
            }
            // The sync observable passes a bool; UpdateDataFromUI does nothing when it is false.
            completedAllSyncProcess = SyncManagerAppProcces.Instance.OnFinishedSyncObserv.Subscribe(UpdateDataFromUI);
            OnTypeContentMenuToShow = Shared.Instance.OnTypeContentObserv.Subscribe(OnMenuContentChange);

            zonesCollectionView.IsVisible = false;
        }

        #endregion

        #region Metodos generales

        private async void UpdateDataFromUI(bool isCompletedSyncProcces)
        {
            // Stops here and unsubscribes when this menu belongs to a shell that is no longer the
            // main page.
            if (DisposeIfOldShell()) return;
            if (isCompletedSyncProcces)
            {
                zoneTapped.TextItem = newZone?.ZoneName ?? "";
                ZonesList = await DAO_Zone.GetZonesName();
                // The items source is rebound only while the list is open; otherwise ShowHideZones
                // binds it when the list is opened.
                if (zonesCollectionView.IsVisible)
                {
                    BindableLayout.SetItemsSource(zonesCollectionView, ZonesList);
                }

                if (string.IsNullOrEmpty(profile))
                {
                    // Only the first profile UID is used; when the chain has a null or the list is
                    // empty, the profile stays empty and is retried on the next sync.
                    List<string> profiles = GlobalKeys.UserAuth?.UserAuthServicios?.Services?.Checklist?.Profiles;
                    if (profiles != null && profiles.Count >= 1)
                    {
                        DO_Profile_ChecklistServer profileUser = await DAO_ProfileChecklistServer.GetProfileUserByUID(profiles[0]);
                        profile = profileUser?.ProfileName;
                        userProfile.TextItem = profile;
                    }
                }

                dateSync.TextItem = GlobalKeys.DateLastSync;
            }
        }

        private bool DisposeIfOldShell() //Menú del shell de una sesión ya cerrada
        {
            // Returns false when no shell was captured or it is still the main page. Otherwise it
            // drops both subscriptions and returns true. For example, after logout replaces the
            // main page, the next sync notification reaching this old menu unsubscribes it.
            if (shell == null || Application.Current.MainPage == shell) return false;
            completedAllSyncProcess?.Dispose();
            OnTypeContentMenuToShow?.Dispose();
            return true;
        }

        private void OnMenuContentChange(Shared.OnTypeContent typeContent)
        {
            if (DisposeIfOldShell()) return;
            // ZoneList hides the list and the zone section and shows the zones header; ContentZone
            // shows the zone section. Other values are ignored.
            switch (typeContent)
            {
                case Shared.OnTypeContent.ZoneList:
                    SetContentMenu(false, false);
                    break;
                case Shared.OnTypeContent.ContentZone:
                    SetContentMenu(false, true);
                    break;
            }
        }

        private async void ShowHideZones(object sender, EventArgs e)
        {
            // On iOS the flyout is set open again before the menu changes.
            if (Device.RuntimePlatform == "iOS")
            {
                Shell.Current.FlyoutIsPresented = true;
            }

            // The layout is updated before the await, so rows change at once; zones are fetched
            // only when no list is cached yet.
            zonesCollectionView.IsVisible = !zonesCollectionView.IsVisible;
            ChangeGridRows();
            if (zonesCollectionView.IsVisible)
            {
                if (ZonesList == null || ZonesList.Count <= 0)
                {
                    ZonesList = await DAO_Zone.GetZonesName();
                }
                BindableLayout.SetItemsSource(zonesCollectionView, ZonesList);
            }
        }

        private async void ShowHideLabels(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                Shell.Current.FlyoutIsPresented = true;
            }

            LabelsTypeListContent.IsVisible = !LabelsTypeListContent.IsVisible;
            ChangeGridRows();
        }

        private async void Zone_Tapped(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                Shell.Current.FlyoutIsPresented = true;
            }

            // The sender must be a Label whose first gesture recognizer is a TapGestureRecognizer;
            // if its CommandParameter is not a VDO_Zone, newZone becomes null.
            await AnimationsClick.AnimFade((View)sender);

            Label label = (Label)sender;
            TapGestureRecognizer gesture = (TapGestureRecognizer)label.GestureRecognizers[0];
            newZone = gesture.CommandParameter as VDO_Zone;
            // SetContentMenu reads newZone for the header text, so it must run after newZone is
            // set.
            SetContentMenu(false, true);

            // Stores the label text, not the zone object, for later InvokeSelectedItem calls.
            selectedZone = label.Text;

            Console.WriteLine("Pulsado " + label.Text);
        }

        private async void LabelTapped(object sender, EventArgs e)
        {
            await AnimationsClick.AnimFade((View)sender);
            
            // The sender must be a ShellMenuTypeList; its TextItem is the item text sent out.
            ShellMenuTypeList typelist = (ShellMenuTypeList)sender;
            selectedTypeList = typelist.TextItem;
            // Keeps the previous global zone when no zone was picked in this menu.
            Shared.Instance.ZoneSelected =newZone ?? Shared.Instance.ZoneSelected;
            Shared.Instance.InvokeSelectedItem(selectedZone, selectedTypeList);

            Console.WriteLine("Pulsado " + selectedTypeList);
        }

        private async void BackTapped(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                Shell.Current.FlyoutIsPresented = true;
            }
            await AnimationsClick.AnimFade((View)sender);
            // Returns to the collapsed state: list and zone section hidden, zones header shown.
            zonesCollectionView.IsVisible = false;
            zones.IsVisible = true;
            LabelsTypeList.IsVisible = false;
            newZone = null;
            ChangeGridRows();
        }

        #endregion

        #region Metodos principales

        private async void HomeTapped(object sender, EventArgs e)
        {
            await AnimationsClick.AnimFade((View)sender);
            // The item text is the localized resource string, so it depends on the current
            // culture.
            selectedTypeList = AppResources.ResourceManager.GetString("txt_Start");
            Shared.Instance.InvokeSelectedItem(selectedZone, selectedTypeList);
        }

        private async void ActionTapped(object sender, EventArgs e)
        {
            await AnimationsClick.AnimFade((View)sender);
            selectedTypeList = AppResources.ResourceManager.GetString("txt_Actions");
            Shared.Instance.InvokeSelectedItem(selectedZone, selectedTypeList);
        }

        private async void QRTapped(object sender, EventArgs e)
        {
            await AnimationsClick.AnimFade((View)sender);
            selectedTypeList = AppResources.ResourceManager.GetString("QR");
            Shared.Instance.InvokeSelectedItem(selectedZone, selectedTypeList);
        }

        #endregion

        #region Metodos de uso general


        /// <summary>
        /// showlistZone controls the zone list; showContentZone shows the zone section and hides
        /// the zones header.
        /// </summary>
        private void SetContentMenu(bool showlistZone, bool showContentZone)
        {
            zonesCollectionView.IsVisible = showlistZone;
            zones.IsVisible = !showContentZone;
            if (zonesCollectionView.IsVisible)
            {
                BindableLayout.SetItemsSource(zonesCollectionView, ZonesList);
            }
            LabelsTypeList.IsVisible = showContentZone;
            LabelsTypeListContent.IsVisible = showContentZone;
            ChangeGridRows();
            if (showContentZone)
            {
                // Header text falls back from the picked zone to the global zone, then to an empty
                // string.
                zoneTapped.TextItem = newZone?.ZoneName ?? Shared.Instance.ZoneSelected?.ZoneName ?? "";
            }
        }

        private void ChangeGridRows()
        {
            // Example: list open and user panel closed gives collectionVisibleUserHidden with a
            // top margin of 10 on the actions list and QR button. With everything closed it gives
            // hidden and zero margins.
            if (zonesCollectionView.IsVisible || LabelsTypeList.IsVisible)
            {
                viewModel.RowIndex = userInformationPanel.IsVisible ? collectionVisibleUserVisible : collectionVisibleUserHidden;
                actionsList.Margin = new Thickness(0, 10, 0, 0);
                qr_button.Margin = new Thickness(0, 10, 0, 0);
            }
            else
            {
                viewModel.RowIndex = userInformationPanel.IsVisible ? userVisibleCollectionHidden : hidden;
                actionsList.Margin = new Thickness(0, 0, 0, 0);
                qr_button.Margin = new Thickness(0, 0, 0, 0);
            }
        }

        #endregion


        #region Metodo de comportamiento del menú usuario

        private async void Disconnect(object sender, EventArgs e)
        {
            // Local state is cleared only when the user confirms; it is reset before the session
            // is closed.
            bool answer = await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Logout"), "", AppResources.ResourceManager.GetString("txt_Accept"), AppResources.ResourceManager.GetString("txt_Cancel"));
            if (answer)
            {
                profile = string.Empty;
                Shared.Instance.ZoneSelected = null;
                newZone = null;
                await LoginHelper.CloseSessionLogin();
            }
        }

        private async void DownloadPhotos(object sender, EventArgs e)
        {
                // The dialogs and popup run on the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bool answer = await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Attention"), AppResources.ResourceManager.GetString("txt_DownloadPhotosPopup"), AppResources.ResourceManager.GetString("txt_Accept"), AppResources.ResourceManager.GetString("txt_Cancel"));
                    if (answer)
                    {
                        DownloadingTemplatePhotos downloadPopup = new DownloadingTemplatePhotos(AppResources.ResourceManager.GetString("txt_DownloadPhotos"));
                        await PopupNavigation.Instance.PushAsync(downloadPopup);
                        // The popup is pushed before the download and popped after it, whatever
                        // the result.
                        string downloadResult = await downloadPopup.DownloadPhotos();
                        //Close
                        await PopupNavigation.Instance.PopAsync();
                        // Any result other than "OK" shows the error message.
                        if (!downloadResult.Equals("OK"))
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Attention"), AppResources.ResourceManager.GetString("txt_ErrorDownloadPhotosPopup"), AppResources.ResourceManager.GetString("txt_Accept"));
                        }
                        else {
                            await Application.Current.MainPage.DisplayAlert(AppResources.ResourceManager.GetString("txt_Attention"), AppResources.ResourceManager.GetString("txt_DownloadPhotosCompleted"), AppResources.ResourceManager.GetString("txt_Accept"));          
                            // ReloadData runs only after a successful download, and only when a
                            // handler is set.
                            Shared.Instance.ReloadData?.Invoke();
                        }
                    }
                });
            
        }

        private async void UserTapped(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                Shell.Current.FlyoutIsPresented = true;
            }

            userInformationPanel.IsVisible = !userInformationPanel.IsVisible;

            // Uses the same selection as ChangeGridRows, but only RowIndex changes; the margins
            // stay as they were.
            bool panelOpened = zonesCollectionView.IsVisible || LabelsTypeList.IsVisible;
            if (userInformationPanel.IsVisible)
            {
                viewModel.RowIndex = panelOpened ? collectionVisibleUserVisible : userVisibleCollectionHidden;
            }
            else
            {
                viewModel.RowIndex = panelOpened ? collectionVisibleUserHidden : hidden;
            }

        }

        #endregion

    }
}
