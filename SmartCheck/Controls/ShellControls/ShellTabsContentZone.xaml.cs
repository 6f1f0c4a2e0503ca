/*
 * Draws a row of tabs, highlights the tab named by a bindable title and turns taps into Shell
 * navigation. Setting SelectedTitleTab, whether from a binding or from code, runs a static
 * handler. That handler bolds the matching label, gives it the app's primary colour, loads its
 * icon from an embedded resource stream and sets its layout background to white. Four tap handlers
 * navigate without animation and share an isBusy flag, so a tap that arrives while one navigation
 * is still awaited is ignored.
 */
using System;
using Xamarin.Forms;

namespace SmartCheck.Controls.ShellControls
{
    public partial class ShellTabsContentZone : ContentView
    {
        /// <summary>
        /// True only while one of the four guarded tap handlers awaits GoToAsync. OnTapAcciones
        /// neither reads nor sets it.
        /// </summary>
        private bool isBusy;

        /// <summary>
        /// Two-way binding lets a bound source both drive which tab is highlighted and receive
        /// changes to it.
        /// </summary>
        public static readonly BindableProperty SelectedTitleTabProperty = BindableProperty.Create(
            "SelectedTitleTab",
            typeof(string),
            typeof(ShellTabsContentZone),
            null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnSelectedTitleTabPropertyChanged
        );

        public string SelectedTitleTab
        {
            get => (string)GetValue(SelectedTitleTabProperty);
            set => SetValue(SelectedTitleTabProperty, value);
        }

        private static void OnSelectedTitleTabPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ShellTabsContentZone control = (ShellTabsContentZone)bindable;

            string newTabTitle = (string)newValue;

            // Any other title, including null, falls to the default case and leaves every tab's
            // look unchanged.
            switch (newTabTitle)
            {
                case "EnCurso":
                    control.enCursoLabel.FontAttributes = FontAttributes.Bold;
                    // The cast needs "AppPrimaryColor" to exist in the application resources and
                    // to hold a Color.
                    control.enCursoLabel.TextColor = (Color)Application.Current.Resources["AppPrimaryColor"];
                    // The embedded resource name is turned into an image source by the
                    // GetStreamForResource extension.
                    control.iconEnCurso.Source = "SmartCheck.Resources.Images.proceso.png".GetStreamForResource();
                    control.layoutEnCurso.BackgroundColor = Color.White;
                    break;
                case "Plantillas":
                    control.plantillasLabel.FontAttributes = FontAttributes.Bold;
                    control.plantillasLabel.TextColor = (Color)Application.Current.Resources["AppPrimaryColor"];
                    control.iconPlantilla.Source = "SmartCheck.Resources.Images.plantilla.png".GetStreamForResource();
                    control.layoutPlantillas.BackgroundColor = Color.White;
                    break;
                case "Periodicos":
                    control.periodicosLabel.FontAttributes = FontAttributes.Bold;
                    control.periodicosLabel.TextColor = (Color)Application.Current.Resources["AppPrimaryColor"];
                    control.iconPeriodico.Source = "SmartCheck.Resources.Images.periodico.png".GetStreamForResource();
                    control.layoutPeriodicos.BackgroundColor = Color.White;
                    break;
                case "Enviados":
                    control.enviadosLabel.FontAttributes = FontAttributes.Bold;
                    control.enviadosLabel.TextColor = (Color)Application.Current.Resources["AppPrimaryColor"];
                    control.iconEnviado.Source = "SmartCheck.Resources.Images.enviado.png".GetStreamForResource();
                    control.layoutEnviados.BackgroundColor = Color.White;
                    break;
                default:
                    break;
            }
        }

        //Constructor
        public ShellTabsContentZone()
        {
            InitializeComponent();
            // Starting false lets the first tap navigate.
            isBusy = false;
        }

        //Vinculaciones
        private async void OnTapEnCurso(object sender, EventArgs e)
        {
            if (!isBusy)
            {
                // The flag is set before the await, so a second tap during the navigation finds it
                // true and does nothing. If GoToAsync throws, the flag stays true.
                isBusy = true;
                // The leading "//" makes this an absolute route. Passing false turns off the
                // navigation animation.
                await Shell.Current.GoToAsync(@"//ContentApp/ListChecklistEnCurso/EnCurso", false);
                isBusy = false;
            }
        }

        private async void OnTapPlantillas(object sender, EventArgs e)
        {
            if (!isBusy)
            {
                isBusy = true;
                await Shell.Current.GoToAsync(@"//ContentApp/ListChecklistPlantillas/Plantillas", false);
                isBusy = false;
            }
        }

        private async void OnTapPeriodicos(object sender, EventArgs e)
        {
            if (!isBusy)
            {
                isBusy = true;
                await Shell.Current.GoToAsync(@"//ContentApp/ListChecklistPeriodicos/Periodicos", false);
                isBusy = false;
            }
        }

        private async void OnTapEnviados(object sender, EventArgs e)
        {
            if (!isBusy)
            {
                isBusy = true;
                await Shell.Current.GoToAsync(@"//ContentApp/ListChecklistEnviados/Enviados", false);
                isBusy = false;
            }
        }

        private async void OnTapAcciones(object sender, EventArgs e)
        {
            // This handler has no busy guard, so repeated taps each start their own navigation.
            await Shell.Current.GoToAsync(@"//ContentApp/ListActions", false);
        }
    }
}
