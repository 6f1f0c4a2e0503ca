using AsyncAwaitBestPractices.MVVM;
using SmartCheck.Features.Popups;
using SmartCheck.Features.PopupInformation;
using SmartCheck.Helpers;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.DOs;
using SmartCheck.Services.Files;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Collections.ObjectModel;
using System.IO;

namespace SmartCheck.Models.VDOs
{
    public class VDO_ChecklistHeaderItem : VDO_ChecklistGeneralItem
    {
        /// <summary>
        /// Bool para observables que sirve para no abrir mas de un popup a la misma vez
        /// </summary>
        public bool isBusy { get; set; }

        /// <summary>
        /// Uid de cabecera de template
        /// </summary>
        public String TemplateHeaderItemUid { get; set; }

        /// <summary>
        /// Flag de si es obligatorio o no
        /// </summary>
        public bool TemplateHeaderItemMandatory { get; set; }

        /// <summary>
        /// Uid de la cabecera en el reporte
        /// </summary>
        public String ReportHeaderItemUid { get; set; }

        /// <summary>
        /// Ruta del documento de la item
        /// </summary>
        public string ItemDocumentPath { get; set; }
        /// <summary>
        /// Url del documento de la item
        /// </summary>
        public string ItemDocumentUrl { get; set; }
        /// <summary>
        /// Nombre del documento de la item
        /// </summary>
        public string ItemDocumentName { get; set; }
        /// <summary>
        /// Extensión del documento de la item
        /// </summary>
        public string ItemDocumentExt { get; set; }
        /// <summary>
        /// Uid del documento de la item
        /// </summary>
        public string ItemDocumentUid { get; set; }
        /// <summary>
        /// Icono de info con descarga de imagenes
        /// </summary>
        public CustomStreamImageSource IconInfoSource { get; set; }
        /// <summary>
        /// Si la item tiene documento
        /// </summary>
        public bool HasDocument { get; set; }

        /// <summary>
        /// Comando utilizado al clickear el icono info
        /// </summary>
        public IAsyncCommand ShowPopupInfoCommand { get; set; }

        /// <summary>
        /// Comando utilizado al clickear el icono de documento
        /// </summary>
        public IAsyncCommand ShowItemDocumentCommand { get; set; }

        /// <summary>
        /// Constructor que inicializa los comandos de info y de documento
        /// </summary>
        public VDO_ChecklistHeaderItem()
        {
            ShowPopupInfoCommand = new AsyncCommand(ShowPopupInfo);
            ShowItemDocumentCommand = new AsyncCommand(ShowItemDocument);
        }

        /// <summary>
        /// Método que abre el popup de info de esta cabecera (Si no hay info simplemente no mostrará el botón info)
        /// </summary>
        /// <returns></returns>
        public async Task ShowPopupInfo()
        {
            // A second tap is ignored while the first is still being handled. The flag is cleared
            // once the push has completed.
            if (!isBusy)
            {
                isBusy = true;
                // Loads the binaries stored under this item's uid so the popup can show them. An
                // empty list is still passed on.
                ObservableCollection<DO_Binary> binaryCollection = new ObservableCollection<DO_Binary>(await DAO_Binary.GetBinaryReadDB(this.ItemUid));
                var popup = new InformationPopupView(this.ItemName, this.ItemDescription, this.InfoHeight, binaryCollection) { CloseWhenBackgroundIsClicked = true };
                await PopupNavigation.Instance.PushAsync(popup, true);
                isBusy = false;
            }
        }

        /// <summary>
        /// Clickear en el icono de documento
        /// </summary>
        /// <returns></returns>
        public async Task ShowItemDocument()
        {
            if (!isBusy)
            {
                isBusy = true;
                PopupPage popup;
                if (File.Exists(ItemDocumentPath))
                {
                    // This looks for the text anywhere in the lower-cased path. Matches open in
                    // the in-app image viewer, and everything else goes to the device's default
                    // app.
                    if (ItemDocumentPath.ToLower().Contains("jpg") || ItemDocumentPath.ToLower().Contains("jpeg") || ItemDocumentPath.ToLower().Contains("png"))
                    {
                        popup = new ImageViewerPopUp(ItemDocumentPath, true);
                        await PopupNavigation.Instance.PushAsync(popup, true);
                    }
                    else
                    {
                        await Launcher.OpenAsync(new OpenFileRequest() { File = new ReadOnlyFile(ItemDocumentPath) });
                    }

                }
                else
                {
                    // The local path is set before downloading, so a later tap takes the
                    // File.Exists branch once the file is saved there. For example, storage
                    // "/data/app", name "manual" and ext "pdf" give "/data/app/manual.pdf", so ext
                    // must not carry its own dot.
                    ItemDocumentPath = FileManager.Instance.GetAppStorage() + "/" + ItemDocumentName + "." + ItemDocumentExt;
                    // A background tap cannot close this popup. UpdateIcon is passed as a
                    // callback.
                    popup = new DocumentDownloadPopup(ItemDocumentName, ItemDocumentUrl, ItemDocumentExt, ItemDocumentUid, UpdateIcon) { CloseWhenBackgroundIsClicked = false };
                    await PopupNavigation.Instance.PushAsync(popup, true);
                }
                isBusy = false;
            }
        }

        /// <summary>
        /// Raises a change notice for ItemDocumentPath so that bindings on it re-read the value.
        /// </summary>
        public void UpdateIcon()
        {
            this.OnPropertyChanged("ItemDocumentPath");
        }

        /// <summary>
        /// Header items hold no answer, so there is nothing to save.
        /// </summary>
        public override Task SaveData()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Header items keep no comment, so this does nothing.
        /// </summary>
        public override Task SaveCommentBD()
        {
            return Task.CompletedTask;
        }

        public override void ClearAnswer()
        {
            //No se implementa Borrar RESPUESTA para items de cabecera Informativa
        }
    }
}
