/*
 * Backs a popup that lists a report item's document binaries and offers commands to close it, open
 * a document, save a comment and remove a document. The constructor stores the identifiers and the
 * general item data, and wires each command to a method. The view binds to these commands and to
 * BinaryList, which the caller must fill because nothing here assigns it. Opening and deleting act
 * on the DO_Binary passed as the command parameter.
 */
using SmartCheck.Base;
using SmartCheck.Models;
using SmartCheck.Models.DOs;
using SmartCheck.Services.Files;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Xamarin.Forms;

namespace SmartCheck.Features.DocumentsPopup
{
    public class DocumentsPopupViewModel : BaseTemplateViewModel
    {
        #region Variables
            public Command CancelarCommand { get; set; }
            public Command ShowCommand { get; set; }
            public Command CommentCommand { get; set; }
            public Command DeleteCommand { get; set; }

            public string ItemUid { get; set; }
            public string UserUid { get; set; }
            public string ReportItemUid { get; set; }
            public string TemplateItemUid { get; set; }
            public string ReportUid { get; set; }

            /// <summary>
            /// Source of the comment save. When it is null, the comment command only toggles
            /// IsBusy.
            /// </summary>
            Models.VDOs.VDO_ChecklistGeneralItem reportItemGeneralData;
            

            private ObservableCollection<DO_Binary> binaryList;
            public ObservableCollection<DO_Binary> BinaryList
            {
                get { return binaryList; }
                set
                {
                    SetProperty(ref binaryList, value, "BinaryList");
                }
            }

            private VDO_Binary selectedItem;
            public VDO_Binary SelectedItem
            {
                get { return selectedItem; }
                // Assigning a non-null value calls the setter once more with null, so the
                // selection is cleared at once and a tapped row never stays selected. Change
                // notification fires for both passes.
                set
                {
                    selectedItem = value;

                    if (SelectedItem != null)
                    {
                        SelectedItem = null;
                    }

                    OnPropertyChanged(nameof(SelectedItem));
                }
            }
        #endregion

        #region Constructor
            public DocumentsPopupViewModel(string itemUid,
                string templateItemUid, string reportUid,
                string reportItemUid, string userUid,
                Models.VDOs.VDO_ChecklistGeneralItem checklistGeneralItem)
            {
                ItemUid = itemUid;
                UserUid = userUid;

                TemplateItemUid = templateItemUid;
                ReportUid = reportUid;
                ReportItemUid = reportItemUid;

                CancelarCommand = new Command(() =>
                {
                    CerrarPopup();
                });


                CommentCommand = new Command(ShowCommentPopup);

                // The generic command expects the tapped binary as its CommandParameter, and
                // DeleteCommand below works the same way.
                ShowCommand = new Command<DO_Binary>((binary) =>
                {
                    ShowPDFSelected(binary);

                });

                DeleteCommand = new Command<DO_Binary>((binary) =>
                {
                    Delete(binary);

                });

                reportItemGeneralData = checklistGeneralItem;


            }
        #endregion

        #region Methods
            /// <summary>
            /// Función para cerrar el popup
            /// </summary>
            public void CerrarPopup()
            {
                // Pops every popup on the plugin's stack with animation, not only this one.
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
            }

            private void ShowPDFSelected(DO_Binary binary)
            {
                string path = null;

                if (binary.BinaryUrl != null)
                {
                    path = binary.BinaryUrl;

                    FileManager.Instance.ViewFile(path);
                }
                else
                {
                    path = binary.BinaryPath;

                    if (path != null)
                    {
                        FileManager.Instance.ViewFile("file://" + path);
                    }
                }
            }

            private async void ShowCommentPopup(object obj)
            {
                // IsBusy keeps a second tap from starting another save while the first is still
                // awaited.
                if (!IsBusy)
                {
                    IsBusy = true;

                    if (reportItemGeneralData != null)
                        await reportItemGeneralData.SaveCommentBD();

                    IsBusy = false;
                }
            }

            public async void Delete(DO_Binary binary)
            {
                // Asks for confirmation with localized title and button texts. DisplayAlert
                // returns true only for the accept button.
                bool result = await Application.Current.MainPage.DisplayAlert(Localization.AppResources.ResourceManager.GetString("txt_DeleteDocument"), "", Localization.AppResources.ResourceManager.GetString("txt_Accept"), Localization.AppResources.ResourceManager.GetString("txt_Cancel"));

                if (result == true)
                {
                    // Removes the entry from the observable list, which updates the bound view. No
                    // file or stored record is touched here.
                    BinaryList.Remove(binary);
                }
            }
        #endregion
    }
}
