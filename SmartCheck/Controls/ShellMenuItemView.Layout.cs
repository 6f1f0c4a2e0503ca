using SmartCheck.Behaviors;
using SmartCheck.Controls.ShellControls;
using SmartCheck.Helpers;
using SmartCheck.Helpers.Extensions;
using SmartCheck.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShellMenuItemView : ContentView
    {
        private Switch OnlineSwitch;
        private ShellMenuItem zones;
        private StackLayout zonesCollectionView;
        private StackLayout LabelsTypeList;
        private ShellMenuItem zoneTapped;
        private StackLayout LabelsTypeListContent;
        private ShellMenuItem actionsList;
        private ShellMenuItem qr_button;
        private ShellMenuItem userIcon;
        private StackLayout userInformationPanel;
        private ShellMenuTypeList userProfile;
        private ShellMenuItem dateSync;
        private ShellMenuItem downloadIcon;
        private ShellMenuItem exitIcon;

        public double TopPosition { get; set; }
#if SHELLMENUITEMVIEW_OTHER_APP // this copy's constructor and handlers come from another app; the other parts' are built
        public ShellMenuItemView()
        {
            InitializeComponent();
            BindableLayout.SetItemsSource(zonesCollectionView, zones_m);
        }
#endif

        private void InitializeComponent()
        {
            var mainViewModel = new ShellMenuItemViewViewModel();
            Resources = new ResourceDictionary { { "MainViewModel", mainViewModel } };
            BackgroundColor = Color.White;

            OnlineSwitch = new Switch();
            zones = new ShellMenuItem();
            zonesCollectionView = new StackLayout();
            LabelsTypeList = new StackLayout();
            zoneTapped = new ShellMenuItem();
            LabelsTypeListContent = new StackLayout();
            actionsList = new ShellMenuItem();
            qr_button = new ShellMenuItem();
            userIcon = new ShellMenuItem();
            userInformationPanel = new StackLayout();
            userProfile = new ShellMenuTypeList();
            dateSync = new ShellMenuItem();
            downloadIcon = new ShellMenuItem();
            exitIcon = new ShellMenuItem();

            var grid = new Grid { Margin = new Thickness(0, 10, 0, 0), BackgroundColor = Color.White };
            for (int i = 0; i < 12; i++)
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Header: home, online/offline switch and back
            var header = new Grid { ColumnSpacing = 0, Margin = new Thickness(0, 0, 20, 0) };
            Grid.SetRow(header, 0);
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            var homeItem = new ShellMenuItem { Padding = new Thickness(30, 0), HorizontalOptions = LayoutOptions.FillAndExpand };
            Grid.SetColumn(homeItem, 0);
            homeItem.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: zones));
            SetImage(homeItem, "SmartCheck.Resources.Images.home.png");
            homeItem.TextItem = Translate("txt_Start");
            homeItem.GestureRecognizers.Add(Tap(HomeTapped));
            header.Children.Add(homeItem);

            var modeLabel = new Label
            {
                Style = FromResources<Style>("TextLateralMenuSwitch"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(modeLabel, 1);
            modeLabel.SetBinding(Label.TextProperty, new Binding("OnlineLoginActivated", source: mainViewModel));
            var onlineTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("OnlineLoginActivated", source: mainViewModel), Value = "True" };
            onlineTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = Translate("txt_DownloadOnline") });
            modeLabel.Triggers.Add(onlineTrigger);
            var offlineTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("OnlineLoginActivated", source: mainViewModel), Value = "False" };
            offlineTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = Translate("txt_DownloadOffline") });
            modeLabel.Triggers.Add(offlineTrigger);
            header.Children.Add(modeLabel);

            Grid.SetColumn(OnlineSwitch, 2);
            OnlineSwitch.Style = FromResources<Style>("OnlineModeSwitchStyle");
            OnlineSwitch.HeightRequest = 30;
            OnlineSwitch.HorizontalOptions = LayoutOptions.EndAndExpand;
            OnlineSwitch.VerticalOptions = LayoutOptions.Center;
            OnlineSwitch.SetBinding(Switch.IsToggledProperty, new Binding("OnlineLoginActivated", source: mainViewModel));
            var toggledBehavior = new EventToCommandBehavior();
            toggledBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Toggled");
            toggledBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("ToggleCommand", source: mainViewModel));
            OnlineSwitch.Behaviors.Add(toggledBehavior);
            header.Children.Add(OnlineSwitch);

            var backItem = new ShellMenuItem { Padding = new Thickness(30, 0) };
            Grid.SetColumn(backItem, 0);
            backItem.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: LabelsTypeList));
            SetImage(backItem, "SmartCheck.Resources.Images.back.png");
            backItem.TextItem = Translate("txt_Return");
            backItem.GestureRecognizers.Add(Tap(BackTapped));
            header.Children.Add(backItem);

            grid.Children.Add(header);

            // Zones
            Grid.SetRow(zones, 1);
            zones.Margin = new Thickness(0, 20, 0, 0);
            zones.Padding = new Thickness(30, 0);
            SetImage(zones, "SmartCheck.Resources.Images.zone.png");
            zones.TextItem = Translate("txt_Zones");
            zones.GestureRecognizers.Add(Tap(ShowHideZones));
            grid.Children.Add(zones);

            var zonesTopLine = new BoxView { Style = FromResources<Style>("LineSeparator") };
            Grid.SetRow(zonesTopLine, 2);
            zonesTopLine.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: zonesCollectionView));
            grid.Children.Add(zonesTopLine);

            Grid.SetRow(zonesCollectionView, 3);
            zonesCollectionView.Padding = FromResources<Thickness>("PaddLayoutLateralMenu");
            zonesCollectionView.BackgroundColor = Color.White;
            zonesCollectionView.Spacing = 20;
            BindableLayout.SetItemTemplate(zonesCollectionView, CreateZoneTemplate());
            grid.Children.Add(zonesCollectionView);

            var zonesBottomLine = new BoxView { Style = FromResources<Style>("LineSeparator") };
            Grid.SetRow(zonesBottomLine, 4);
            zonesBottomLine.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: zonesCollectionView));
            grid.Children.Add(zonesBottomLine);

            // Project lists by status
            Grid.SetRow(LabelsTypeList, 3);
            LabelsTypeList.BackgroundColor = Color.White;
            LabelsTypeList.IsVisible = false;

            zoneTapped.Margin = new Thickness(0, 10, 0, 0);
            zoneTapped.Padding = new Thickness(30, 0);
            SetImage(zoneTapped, "SmartCheck.Resources.Images.zone.png");
            zoneTapped.GestureRecognizers.Add(Tap(ShowHideLabels));
            LabelsTypeList.Children.Add(zoneTapped);

            LabelsTypeListContent.Margin = new Thickness(0);
            LabelsTypeListContent.Padding = new Thickness(0);

            var labelsTopLine = new BoxView { Style = FromResources<Style>("LineSeparator") };
            Grid.SetRow(labelsTopLine, 4);
            LabelsTypeListContent.Children.Add(labelsTopLine);

            LabelsTypeListContent.Children.Add(CreateTypeItem(0, "SmartCheck.Resources.Images.proceso.png", "txt_InProgress"));
            LabelsTypeListContent.Children.Add(CreateTypeItem(1, "SmartCheck.Resources.Images.plantilla.png", "txt_Templates"));
            LabelsTypeListContent.Children.Add(CreateTypeItem(2, "SmartCheck.Resources.Images.periodico.png", "txt_Periodic"));
            LabelsTypeListContent.Children.Add(CreateTypeItem(3, "SmartCheck.Resources.Images.enviado.png", "txt_Sended"));

            var labelsBottomLine = new BoxView { Style = FromResources<Style>("LineSeparator") };
            Grid.SetRow(labelsBottomLine, 4);
            LabelsTypeListContent.Children.Add(labelsBottomLine);

            LabelsTypeList.Children.Add(LabelsTypeListContent);
            grid.Children.Add(LabelsTypeList);

            // Actions
            actionsList.SetBinding(Grid.RowProperty, new Binding("RowIndex[0]", source: mainViewModel));
            actionsList.Margin = new Thickness(0, 0, 0, 0);
            actionsList.Padding = new Thickness(30, 0);
            SetImage(actionsList, "SmartCheck.Resources.Images.listActionsIconMenu.png");
            actionsList.TextItem = Translate("txt_Actions");
            actionsList.GestureRecognizers.Add(Tap(ActionTapped));
            grid.Children.Add(actionsList);

            // QR codes
            qr_button.SetBinding(Grid.RowProperty, new Binding("RowIndex[1]", source: mainViewModel));
            qr_button.Margin = new Thickness(0, 0, 0, 0);
            qr_button.Padding = new Thickness(30, 0);
            SetImage(qr_button, "SmartCheck.Resources.Images.nestedIcon.png");
            qr_button.SetValue(ShellMenuItem.TextItemProperty, "QR");
            qr_button.GestureRecognizers.Add(Tap(QRTapped));
            grid.Children.Add(qr_button);

            // User
            userIcon.SetBinding(Grid.RowProperty, new Binding("RowIndex[2]", source: mainViewModel));
            userIcon.Margin = new Thickness(0, 10, 0, 0);
            userIcon.Padding = new Thickness(30, 0);
            SetImage(userIcon, "SmartCheck.Resources.Images.user.png");
            userIcon.TextItem = Translate("txt_InfoUser");
            userIcon.GestureRecognizers.Add(Tap(UserTapped));
            grid.Children.Add(userIcon);

            userInformationPanel.BackgroundColor = Color.White;
            userInformationPanel.IsVisible = false;
            userInformationPanel.SetBinding(Grid.RowProperty, new Binding("RowIndex[3]", source: mainViewModel));

            userInformationPanel.Children.Add(new BoxView { Style = FromResources<Style>("LineSeparator") });

            var userName = new ShellMenuTypeList { Padding = FromResources<Thickness>("PaddTypeItemLateralMenu") };
            userName.SetValue(ShellMenuTypeList.SourceImageItemProperty, "SmartCheck.Resources.Images.user.png");
            userName.SetBinding(ShellMenuTypeList.TextItemProperty, new Binding("UserAuthServicios.UserName", source: SmartCheck.Common.GlobalKeys.UserAuth));
            userInformationPanel.Children.Add(userName);

            var userMail = new ShellMenuTypeList { Padding = FromResources<Thickness>("PaddTypeItemLateralMenu") };
            userMail.SetValue(ShellMenuTypeList.SourceImageItemProperty, "SmartCheck.Resources.Images.arroba_blue.png");
            userMail.SetBinding(ShellMenuTypeList.TextItemProperty, new Binding("UserAuthServicios.UserMail", source: SmartCheck.Common.GlobalKeys.UserAuth));
            userInformationPanel.Children.Add(userMail);

            userProfile.Padding = FromResources<Thickness>("PaddTypeItemLateralMenu");
            userProfile.SetValue(ShellMenuTypeList.SourceImageItemProperty, "SmartCheck.Resources.Images.rol_blue.png");
            userInformationPanel.Children.Add(userProfile);

            userInformationPanel.Children.Add(new BoxView { Style = FromResources<Style>("LineSeparator") });
            grid.Children.Add(userInformationPanel);

            // Last synchronization
            dateSync.SetBinding(Grid.RowProperty, new Binding("RowIndex[4]", source: mainViewModel));
            dateSync.Margin = new Thickness(0, 10, 0, 0);
            dateSync.Padding = new Thickness(30, 0);
            dateSync.SetValue(ShellMenuItem.SourceImageItemProperty, "SmartCheck.Resources.Images.sync_blue.png");
            grid.Children.Add(dateSync);

            // Download photos
            downloadIcon.SetBinding(Grid.RowProperty, new Binding("RowIndex[5]", source: mainViewModel));
            downloadIcon.Margin = new Thickness(0, 10, 0, 0);
            downloadIcon.Padding = new Thickness(30, 0);
            SetImage(downloadIcon, "SmartCheck.Resources.Images.download_Images.png");
            downloadIcon.TextItem = Translate("txt_DownloadAllPhotos");
            downloadIcon.GestureRecognizers.Add(Tap(DownloadPhotos));
            grid.Children.Add(downloadIcon);

            // Sign out
            exitIcon.SetBinding(Grid.RowProperty, new Binding("RowIndex[6]", source: mainViewModel));
            exitIcon.Margin = new Thickness(0, 10, 0, 0);
            exitIcon.Padding = new Thickness(30, 0);
            SetImage(exitIcon, "SmartCheck.Resources.Images.logout.png");
            exitIcon.TextItem = Translate("txt_Disconect");
            exitIcon.GestureRecognizers.Add(Tap(Disconnect));
            grid.Children.Add(exitIcon);

            Content = grid;
        }

        private ShellMenuTypeList CreateTypeItem(int row, string image, string textKey)
        {
            var item = new ShellMenuTypeList { Padding = FromResources<Thickness>("PaddTypeItemLateralMenu") };
            Grid.SetRow(item, row);
            item.SetValue(ShellMenuTypeList.SourceImageItemProperty, image);
            item.TextItem = Translate(textKey);
            item.GestureRecognizers.Add(Tap(LabelTapped));
            return item;
        }

        private static void SetImage(ShellMenuItem item, string image)
        {
            item.SetValue(ShellMenuItem.SourceImageItemProperty, image);
            item.SetValue(ShellMenuItem.SourceImageSizeProperty, 30d);
        }

        private static TapGestureRecognizer Tap(EventHandler handler)
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += handler;
            return tap;
        }

        private static string Translate(string key) =>
            (string)new TranslateExtension { Text = key }.ProvideValue(null);

        private static T FromResources<T>(string key) => (T)Application.Current.Resources[key];
#if SHELLMENUITEMVIEW_OTHER_APP // this copy's constructor and handlers come from another app; the other parts' are built

        private async void Close_Window(object sender, EventArgs e)
        {
            if (MasterDetailViewMaster.InstanceMasterDetailViewMaster != null)
                await MasterDetailViewMaster.InstanceMasterDetailViewMaster.CloseWindow();
        }

        private async void OfflineMode_Tapped(object sender, EventArgs e)
        {
            await (BindingContext as MainViewModel).OfflineMode_Tapped();
            if(MasterDetailViewMaster.InstanceMasterDetailViewMaster != null)
                await MasterDetailViewMaster.InstanceMasterDetailViewMaster.CloseWindow();
        }

        private void QRTapped(object sender, EventArgs e)
        {
            var main = Xamarin.Forms.Application.Current.MainPage as MasterDetailViewMaster;
            if (!string.IsNullOrEmpty(GlobalKeys.IdAplicacion))
            {
                App.Mf.DispatchQueueMainThread(() =>
                {
                    (main?.Detail as NavigationPageController)?.PopToRootAsync();
                    MasterDetailViewMaster.Navigation.NavigationExpecific(new BarcodeListPage(main), false);
                    main.IsPresented = !main.IsPresented;
                });
            }
            
        }

        private async void HomeTapped(object sender, EventArgs e)
        {
            var main = Xamarin.Forms.Application.Current.MainPage as MasterDetailViewMaster;
            await ServiceSearchData.CheckCodeMultipleValueAsync(projects: true);
            if (App.OfflineMode || AppData.CheckExitsAuthOffLine)
            {
                if (App.HomePageViewModel.ListSearch != null)
                {
                    App.HomePageViewModel.ListSearch.Filter = string.Empty;
                    App.HomePageViewModel.RefreshData();
                }
                App.Mf.DispatchQueueMainThread(() =>
                {
                    Views.AdministrativeDocuments.Pages.HomeDocumentsPage homeDocumentsPage = new Views.AdministrativeDocuments.Pages.HomeDocumentsPage();
                    ((NavigationPageController)main.Detail).InsertPageBefore(homeDocumentsPage, ((NavigationPageController)main.Detail).Pages[0]);
                    (main?.Detail as NavigationPageController)?.PopToRootAsync();
                    main.IsPresented = !main.IsPresented;
                });
            }
            else
            {
                main?.LoadingPage(async () => await NavigationService.RedirecToProject_Page(), Menu_m);
            }
        }

        private async void ShowHideZones(object sender, EventArgs e)
        {
            await CheckZones();

            LabelsTypeList.IsVisible = false;
            zones.IsVisible = zonesCollectionView.IsVisible = !zonesCollectionView.IsVisible;
        }

        private void ActionTapped(object sender, EventArgs e)
        {
            var main = Xamarin.Forms.Application.Current.MainPage as MasterDetailViewMaster;
            App.Mf.DispatchQueueMainThread(() =>
            {
                (main?.Detail as NavigationPageController)?.PopToRootAsync();
                MasterDetailViewMaster.Navigation.NavigationExpecific(new ActionsListHomePage(main), false);
                main.IsPresented = !main.IsPresented;
            });
        }

        private void BackTapped(object sender, EventArgs e)
        {
            LabelsTypeList.IsVisible = zonesCollectionView.IsVisible = false;
            zones.IsVisible = true;
        }

        private void ShowHideLabels(object sender, EventArgs e)
        {
            LabelsTypeList.IsVisible = !LabelsTypeList.IsVisible;
            zones.IsVisible = zonesCollectionView.IsVisible = !LabelsTypeList.IsVisible;
        }

        private async void LabelTapped(object sender, EventArgs e)
        {
            var main = Xamarin.Forms.Application.Current.MainPage as MasterDetailViewMaster;
            if (!string.IsNullOrEmpty(GlobalKeys.IdAplicacion) || !string.IsNullOrEmpty(GlobalKeys.CodigoAplicacion))
            {
                var status = ((sender as ShellMenuTypeList).BindingContext as Label).AutomationId;
                string title = ((sender as ShellMenuTypeList).BindingContext as Label).Text;
                App.Mf.DispatchQueueMainThread(async () =>
                {
                    var page = new AllProjectsPage(main, new AllProjectsViewModel(status), title);
                    (main?.Detail as NavigationPageController)?.PopToRootAsync();
                    if((Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault().GetType().ToString()).Equals(page.GetType().ToString()) == false)
                        await MasterDetailViewMaster.Navigation.NavigationExpecific(page);
                    main.IsPresented = !main.IsPresented;
                });
            }
        }

        private void UserTapped(object sender, EventArgs e)
        {
            var main = Xamarin.Forms.Application.Current.MainPage as MasterDetailViewMaster;
            App.Mf.DispatchQueueMainThread(() =>
            {
                if(!(NotificationsPage.Instancia is MiEmpresa.FirebaseNotificacionServicios.Views.Pages.NotificacionMasterPage notificacionMasterPage))
                {
                    NotificationsPage.Instancia = new NotificationsPage();
                    notificacionMasterPage = new MiEmpresa.FirebaseNotificacionServicios.Views.Pages.NotificacionMasterPage();
                }
                (main?.Detail as NavigationPageController)?.PopToRootAsync();
                MasterDetailViewMaster.Navigation.NavigationExpecific(notificacionMasterPage, false);
                main.IsPresented = !main.IsPresented;
            });
        }

        private async void DownloadPhotos(object sender, EventArgs e)
        {
            await new PopupPageCentered(
                                AppResources.txt_GetAllPhotos,
                                AppResources.txt_DownloadPhotosAll + "?",
                                AppResources.txt_Yes,
                                AppResources.txt_No,
                                async () =>
                                {
                                    try
                                    {
                                        if (!CrossMedia.Current.IsTakePhotoSupported)
                                        {
                                            (Xamarin.Forms.Application.Current.MainPage as MasterDetailViewMaster)?.ShowError(AppResources.txt_AddPhotosError);
                                        }
                                        else
                                        {
                                            (Xamarin.Forms.Application.Current.MainPage as MasterDetailViewMaster)?.LoadingPage(() => AppData.DownloadDataOffline(absolutePath: true));
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        await WindowPopup.DisplayAlert(@"SmartCheck.Controls.ShellMenuItemView.DownloadPhotos", ex.Message);
                                    }

                                },
                                () =>
                                {
                                    (Xamarin.Forms.Application.Current.MainPage as MasterDetailViewMaster)?.Loading(() => null);
                                },
                                true).ShowPopupAsync();
        }

        private void Disconnect(object sender, EventArgs e)
        {
            App.Mf.DispatchQueueMainThread(() =>
            {
                (Xamarin.Forms.Application.Current.MainPage as MasterDetailViewMaster)?.Disconnect();
            });
        }
#endif
    }
}
