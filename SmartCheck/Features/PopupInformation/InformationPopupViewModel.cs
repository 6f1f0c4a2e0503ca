/*
 * Holds the bindable state of an information popup: a title, a text, a height for the text area
 * and an optional list of attached binaries. The constructor fills these and reveals the list only
 * when it receives a non-empty one. ShowCommand passes a tapped binary to ShowDocumentSelected. If
 * the file is already in app storage, it is shown in an image viewer popup, opened by URL through
 * FileManager, or handed to the platform launcher. Otherwise a download popup is pushed.
 */
using AsyncAwaitBestPractices.MVVM;
using MvvmHelpers;
using Rg.Plugins.Popup.Services;
using SmartCheck.Features.Popups;
using SmartCheck.Models.DOs;
using SmartCheck.Services.Files;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SmartCheck.Features.PopupInformation
{
    public class InformationPopupViewModel : ObservableObject
    {
        private string titleInformation;
       
        private string information;
       
        private ObservableCollection<DO_Binary> binaryList;
        
        private bool listVisible;
       
        /// <summary>
        /// Plain public field, so changes raise no property notification. It guards
        /// ShowDocumentSelected against a second tap while one is in progress.
        /// </summary>
        public bool isBusy = false;

        private GridLength infoHeight = GridLength.Auto;

        public string TitleInformation
        {
            get => titleInformation;
            set => SetProperty(ref titleInformation, value);
        }

        public string Information
        {
            get => information;
            set => SetProperty(ref information, value);
        }
        
        public ObservableCollection<DO_Binary> BinaryList
        {
            get => binaryList;
            set => SetProperty(ref binaryList, value);
        }

        public bool ListVisible
        {
            get => listVisible;
            set => SetProperty(ref listVisible, value);
        }

        public GridLength InfoHeight
        {
            get => infoHeight;
            set => SetProperty(ref infoHeight, value);
        }


        public InformationPopupViewModel(string titleInformation, string information, GridLength infoHeight, ObservableCollection<DO_Binary> binaryList = null)
        {
            ShowCommand = new AsyncCommand<DO_Binary>(ShowDocumentSelected);
            TitleInformation = titleInformation;
            Information = information;
            InfoHeight = infoHeight;
           
            // With a null or empty list, ListVisible stays false and BinaryList stays null.
            if (binaryList != null && binaryList.Count > 0)
            {
                ListVisible = true;
                BinaryList = binaryList;
            }
        }

        public IAsyncCommand<DO_Binary> ShowCommand { get; set; }
     
        private async Task ShowDocumentSelected(DO_Binary binary)
        {
            if (!isBusy)
            {
                isBusy = true;
                //Verificar archivo
                string file = FileManager.Instance.GetAppStorage() + "/" + binary.BinaryName + "." + binary.BinaryExt;
                // The path joins storage, name and extension. For example, name "report" and
                // extension "pdf" give "<storage>/report.pdf".
                if (File.Exists(file))
                {
                    // The extension is lowercased first, so "PNG" or "Jpeg" also count as images.
                    bool isImage = binary.BinaryExt.ToLower().Equals("jpg") || binary.BinaryExt.ToLower().Equals("jpeg") || binary.BinaryExt.ToLower().Equals("png");

                    // On iOS every file takes this branch. On other platforms only images do, and
                    // everything else goes to the launcher.
                    if (DeviceInfo.Platform.Equals(DevicePlatform.iOS) | isImage)
                    {
                        // Base64 content, when present, is shown in preference to the file on
                        // disk.
                        if (!string.IsNullOrEmpty(binary.BinaryBase64))
                        {
                            //En Base 64
                            await PopupNavigation.Instance.PushAsync(new ImageViewerPopUp(binary));
                        }
                        else if (isImage)
                        {
                            //Es imagen
                            await PopupNavigation.Instance.PushAsync(new ImageViewerPopUp(file, true), true);
                        }
                        else
                        {
                            //Es otro archivo distinto a imagen. Debe abrir web
                            FileManager.Instance.ViewFile(binary.BinaryUrl);
                        }
                    }
                    else
                    {
                        //abrirlo con launcher
                        await Launcher.OpenAsync(new OpenFileRequest()
                        {
                            File = new ReadOnlyFile(file)
                        });
                    }
                }
                else
                {
                    // The user cannot dismiss this popup by tapping the background.
                    DocumentDownloadPopup p = new DocumentDownloadPopup(binary.BinaryName, binary.BinaryUrl, binary.BinaryExt, binary.BinaryUid)
                    {
                        CloseWhenBackgroundIsClicked = false
                    };
                    await PopupNavigation.Instance.PushAsync(p, true);
                }
                // Cleared only after the awaited popup push or launcher call has returned, so taps
                // during that time are ignored.
                isBusy = false;
            }
        }
    }
}
