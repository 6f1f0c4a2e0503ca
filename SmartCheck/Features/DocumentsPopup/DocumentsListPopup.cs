using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SmartCheck.Models.DOs;

namespace SmartCheck.Features.DocumentsPopup
{
    /* Popup de documentos de una pregunta o de una accion (BindingContext: DocumentsListPopupViewModel) */
    public partial class DocumentsListPopup : PopupPage
    {
        readonly DocumentsListPopupViewModel viewModel;

        public DocumentsListPopup()
        {
            InitializeComponent();
            viewModel = new DocumentsListPopupViewModel();
            BindingContext = viewModel;
        }

        /* Abre el popup con los documentos de la pregunta y devuelve los añadidos, los quitados y el comentario */
        public static async Task<(Dictionary<string, DO_Binary> Added, List<DO_Binary> Removed, string comment)> ManageDocuments(ObservableCollection<DO_Binary> binaryList, string reportItemUid, string previousComment, bool isAnswered, bool hasAction)
        {
            // The view model creates its completion source here, before the push, so a close that
            // happens during or right after the push already has a task to complete.
            var popup = new DocumentsListPopup();
            var result = popup.viewModel.ManageDocuments(binaryList, reportItemUid, previousComment, isAnswered, hasAction);
            await PopupNavigation.Instance.PushAsync(popup);
            // Completes only when the view model's Close sets the result, which happens just
            // before the popup is popped.
            return await result;
        }

        /* Atras: cierra devolviendo los cambios, como el boton */
        protected override bool OnBackButtonPressed()
        {
            viewModel.CerrarPopup();
            // Returning true stops the platform from popping the page itself. The view model pops
            // it after handing back the changes.
            return true;
        }

        /* Abre el popup con los documentos de la accion y devuelve los añadidos y los quitados */
        public static async Task<(Dictionary<string, DO_Binary> Added, List<DO_Binary> Removed)> ManageDocumentsActions(ObservableCollection<DO_Binary> binaryList, string actionUid)
        {
            var popup = new DocumentsListPopup();
            var result = popup.viewModel.ManageDocumentsActions(binaryList, actionUid);
            await PopupNavigation.Instance.PushAsync(popup);
            return await result;
        }
    }
}
