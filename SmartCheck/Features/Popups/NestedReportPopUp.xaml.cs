using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SmartCheck.Features.Popups;
using SmartCheck.Models.DOs;
using SmartCheck.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Features.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NestedReportPopUp : PopupPage
    {
        public NestedReportPopUpViewModel viewModel;
        public NestedReportPopUp()
        {
            // The view model is created before InitializeComponent so bindings resolve against it
            // from the start.
            viewModel = new NestedReportPopUpViewModel();
            BindingContext = viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Método responsable de añadir el elemento relacionado al informe padre
        /// </summary>
        /// <param name="report">Informe</param>
        /// <returns>Devuelve el texto asociado</returns>
        public static async Task<string> AddNestedReport(DO_Report report)
        {
            // Creamos el Popup del Informe anidado
            var nestedReportPopup = new NestedReportPopUp();
            // The popup is shown before the related report is loaded. After ConfigureAwait(false),
            // the rest may run off the UI thread.
            await PopupNavigation.Instance.PushAsync(nestedReportPopup).ConfigureAwait(false);

            // Cargamos en el viewModel el informe relacionado
            return await nestedReportPopup.viewModel.ReportRelated(report).ConfigureAwait(false);
        }

        /// <summary>
        /// Sobrecarga para el cerrado de popUp cuando se pulsa la tecla atrás
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the default back navigation, so closing is left to CerrarPopup.
            viewModel.CerrarPopup();
            return true;
        }

        /// <summary>
        /// Método que detecta si el usuario a pulsado fuera del popup y lo cierra
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup library from also removing the page, so closing is
            // left to CerrarPopup.
            viewModel.CerrarPopup();
            return false;// Para cerrar el popup
        }
    }
}
