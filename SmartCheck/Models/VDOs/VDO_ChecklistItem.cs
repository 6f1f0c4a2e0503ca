/*
 * Backs a checklist item whose report entry can carry attached documents, a comment and an action,
 * and which can show an info popup and the template's own document. Each popup entry point checks
 * and sets Shared.Instance.IsBusyFromReportActions, so report actions cannot overlap. Adding
 * documents registers ChangeState and AgregateDocumentsFromAction on Shared.Instance.
 * AgregateDocumentsAux then loads the stored documents, comment and action, opens the documents
 * popup, writes back the changes, and refreshes HasDocument and AgregateIcon. The report item row
 * is created on the first write and its uid is kept; SaveData does nothing here and is overridden
 * by answer-bearing subclasses.
 */
using Rg.Plugins.Popup.Services;
using SmartCheck.Features.DocumentsPopup;
using SmartCheck.Common;
using SmartCheck.Helpers;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.DOs;
using SmartCheck.Services.Files;
using SmartCheck.Services.IPopupActions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SmartCheck.Features.Popups;
using Xamarin.Forms;
using SmartCheck.Features.PopupInformation;
using Xamarin.Essentials;
using static SmartCheck.Common.Shared;
using OpenFileRequest = Xamarin.Essentials.OpenFileRequest;
using ReadOnlyFile = Xamarin.Essentials.ReadOnlyFile;
using AsyncAwaitBestPractices.MVVM;

namespace SmartCheck.Models.VDOs
{
    public class VDO_ChecklistItem : VDO_ChecklistGeneralItem, IDocuments
    {
        public IDisposable OnOpenDocumentActionSubscription;

        /// <summary>
        /// ReadQR is virtual and empty in this class, so the command runs whatever override a
        /// subclass provides.
        /// </summary>
        public VDO_ChecklistItem()
        {
            ShowPopupInfoCommand = new AsyncCommand(ShowPopupInfo);
            AgregateDocumentsCommand = new AsyncCommand(AgregateDocuments);
            ShowItemDocumentCommand = new AsyncCommand(ShowItemDocument);
            ReadQRCommand = new AsyncCommand(ReadQR);
        }

        public string TemplateItemUid { get; set; }
        public string ItemStyleUid { get; set; }
        public string ReportItemUid { get; set; }
        public string ItemDocumentPath { get; set; }
        public string ItemDocumentUrl { get; set; }
        public string ItemDocumentName { get; set; }
        public string ItemDocumentExt { get; set; }
        public string ItemDocumentUid { get; set; }
        public CustomStreamImageSource IconInfoSource { get; set; }
        public bool HasDocument { get; set; }
        public ObservableCollection<DO_Binary> BinaryList { get; set; }

        public IAsyncCommand ReadQRCommand { get; set; }
        protected virtual async Task ReadQR()
        {
        }

        public IAsyncCommand ShowPopupInfoCommand { get; set; }
        /// <summary>
        /// Binaries are looked up by ItemUid rather than by report item. The local collection hides
        /// the BinaryList property, which stays unchanged. The busy flag is released once PushAsync
        /// completes.
        /// </summary>
        public async Task ShowPopupInfo()
        {
            if (!Shared.Instance.IsBusyFromReportActions)
            {
                Shared.Instance.IsBusyFromReportActions = true;
                ObservableCollection<DO_Binary> BinaryList = new ObservableCollection<DO_Binary>(
                    await DAO_Binary.GetBinaryReadDB(itemUid: ItemUid)
                );
                var popup = new InformationPopupView(ItemName, ItemDescription, InfoHeight, BinaryList)
                {
                    CloseWhenBackgroundIsClicked = true
                };
                await PopupNavigation.Instance.PushAsync(popup);
                Shared.Instance.IsBusyFromReportActions = false;
            }
        }

        public IAsyncCommand ShowItemDocumentCommand { get; set; }
        /// <summary>
        /// Opens the template document if its file exists and otherwise shows the download popup.
        /// The finally block clears the busy flag even when opening the file throws.
        /// </summary>
        public async Task ShowItemDocument()
        {
            if (!Shared.Instance.IsBusyFromReportActions)
            {
                Shared.Instance.IsBusyFromReportActions = true;
                try
                {
                if (File.Exists(ItemDocumentPath))
                {
                    // The extension test is a substring match on the whole lower-cased path. So
                    // both "/x/photo.JPG" and any path merely containing "png" go to the image
                    // viewer, and everything else goes to the platform launcher.
                    if (ItemDocumentPath.ToLower().Contains("jpg") ||
                        ItemDocumentPath.ToLower().Contains("jpeg") ||
                        ItemDocumentPath.ToLower().Contains("png"))
                    {
                        var popup = new ImageViewerPopUp(ItemDocumentPath, true);
                        await PopupNavigation.Instance.PushAsync(popup);
                    }
                    else
                    {                        
                        await Launcher.OpenAsync(new OpenFileRequest
                        {
                            File = new ReadOnlyFile(ItemDocumentPath)
                        });
                    }
                }
                else
                {
                    // Points ItemDocumentPath at app storage + "/Template_Photos/" + uid + "." +
                    // ext, the path the next call checks with File.Exists. For example, uid A1 and
                    // ext pdf give ".../Template_Photos/A1.pdf". The callback handed to the popup
                    // calls UpdateIcon.
                    ItemDocumentPath = FileManager.Instance.GetAppStorage() +
                            "/Template_Photos/" + ItemDocumentUid + "." + ItemDocumentExt;
                    var popup = new DocumentDownloadPopup(ItemDocumentName, ItemDocumentUrl, ItemDocumentExt, ItemDocumentUid,
                        ()=>
                        {
                            UpdateIcon();
                        })
                    {
                        CloseWhenBackgroundIsClicked = false
                    };                    
                    await PopupNavigation.Instance.PushAsync(popup);
                }
                }
                finally
                {
                    Shared.Instance.IsBusyFromReportActions = false;
                }
            }
        }

        /// <summary>
        /// Raises a change for ItemDocumentPath without altering it, so bindings that depend on
        /// that path re-evaluate.
        /// </summary>
        public void UpdateIcon()
        {
            OnPropertyChanged(nameof(ItemDocumentPath));
        }

        public IAsyncCommand AgregateDocumentsCommand { get; set; }

        /// <summary>
        /// Registers this item's handlers on the shared instance before opening the popup,
        /// replacing whatever an earlier item set. They remain registered after this method
        /// returns.
        /// </summary>
        private async Task AgregateDocuments()
        {
            if (!Shared.Instance.IsBusyFromReportActions)
            {
                Shared.Instance.IsBusyFromReportActions = true;

                Shared.Instance.OnCloseActionDelegate = ChangeState;
                Shared.Instance.OnOpenDocumentActionDelegate = AgregateDocumentsFromAction;
                await AgregateDocumentsAux();

                Shared.Instance.IsBusyFromReportActions = false;
            }
        }

        private async Task AgregateDocumentsAux()
        {
            // Stays null when no report item row exists, so an empty comment coming back from the
            // popup still counts as a change and gets saved.
            string previousComment = null; // variable to decide if it has any changes
            var documentsReadDB = await DAO_Binary.GetBinaryByReportItem(ReportItemUid, GlobalKeys.ReportsDatabase);
            // The popup edits this copy, while documentsReadDB keeps the stored state.
            ObservableCollection<DO_Binary> documentsWriteDB = new ObservableCollection<DO_Binary>(documentsReadDB);

            //Time 1
            //Get Report Item Comments
            var reportItemComments = await DAO_ReportItem.GetReportItemComment(ReportItemUid);
            if (reportItemComments != null)
            {
                previousComment = reportItemComments.ReportItemComment;
            }

            VDO_Action actionSelected = await DAO_Action.GetActionByReportItemUid(ReportItemUid);
            //Check if item is required for objects in "N/A" status
            DO_Item item = await DAO_Template.GetItemByTemplateItemUid(TemplateUID);

            // Time 2
            // Open popup
            var (added, removed, comment) = await DocumentsListPopup.ManageDocuments(documentsWriteDB, 
                ReportItemUid, 
                previousComment,
                IsAnswered && item?.ItemStyleUid != "DF963858-1873-EA11-80F9-0050562E716F", 
                actionSelected != null /*Check if it has action*/
                );
            
            // Additions are stored before removals are unlinked. The comment is written only when
            // it differs from the loaded one.
            await AgregateAddedDocuments(added).ConfigureAwait(false);
            //Delete removed documents
            await DeleteRemovedDocuments(removed).ConfigureAwait(false);
            if (previousComment != comment)
            {
                await AgregateItemComment(comment).ConfigureAwait(false);
            }

            // Re-read after the writes, so HasDocument and the icon reflect what is stored rather
            // than what the popup returned.
            var documentsNewReadDB = await DAO_Binary.GetBinaryByReportItem(ReportItemUid, GlobalKeys.ReportsDatabase);

            int DocumentsCount = documentsNewReadDB.Count;
            HasDocument = DocumentsCount > 0 || !string.IsNullOrEmpty(comment);
            var actionCurrent = await DAO_Action.GetActionByReportItemUid(ReportItemUid);
            // The plain icon is restored only when nothing is attached at all. Otherwise the dark
            // icon set while saving, or the icon already shown, is kept.
            if (DocumentsCount == 0 && string.IsNullOrEmpty(comment) && actionCurrent == null)
            {
                AgregateIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.agregar.png");
            }
        }

        /// <summary>
        /// Called by the action flow registered in AgregateDocuments. It ignores its argument, sets
        /// the busy flag without checking it first, and reruns the whole popup cycle.
        /// </summary>
        public async void AgregateDocumentsFromAction(bool obj)
        {
            Shared.Instance.IsBusyFromReportActions = true;
            await AgregateDocumentsAux();
            Shared.Instance.IsBusyFromReportActions = false;
        }

        /// <summary>
        /// For each added binary, the binary row is saved first and then linked to the report item.
        /// If the item has no row yet, the first entry creates the report item with an empty
        /// comment and a fixed score uid. That sets ReportItemUid, so the remaining entries take
        /// the else branch and only add links. An empty dictionary changes nothing, including the
        /// icon.
        /// </summary>
        private async Task AgregateAddedDocuments(Dictionary<string, DO_Binary> added)
        {
            foreach (var binary in added)
            {
                AgregateIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.agregarDark.png");
                await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(binary.Value); //the gallery image is not saved by the popup
                if (ReportItemUid == null)
                {
                    ReportItemUid = temporalReportItemUID ?? Guid.NewGuid().ToString();

                    var doReportItem = new DO_ReportItem //Create DO_Report Answer - answered questions
                    {
                        ReportItemUid = ReportItemUid,
                        ChangedAt = DateTime.UtcNow,
                        CreatedAt = DateTime.UtcNow,
                        Enabled = true,
                        ReportItemComment = "",
                        ScoreUid = "F95A91CD-EC74-EA11-80F9-0050562E716F",
                        UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                        ReportUid = ReportUid,
                        TemplateItemUid = TemplateItemUid,
                        IsConditional=IsConditional,
                        ConditionalParentUID=ConditionalParentUID,
                        ConditionalParentValue=ConditionalParentValue
                    };

                    await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(doReportItem);
                    var db = new DO_ReportItemBinary()
                    {
                        ReportItemBinaryUid = Guid.NewGuid().ToString().ToUpper(),
                        ReportItemUid = ReportItemUid,
                        ReportItemBinaryName = binary.Value.BinaryName,
                        BinaryUid = binary.Value.BinaryUid,
                        UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                        CreatedAt = DateTime.UtcNow,
                        ChangedAt = DateTime.UtcNow
                    };
                    await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(db);
                }
                else
                {
                    var db = new DO_ReportItemBinary()
                    {
                        ReportItemBinaryUid = Guid.NewGuid().ToString().ToUpper(),
                        ReportItemUid = ReportItemUid,
                        ReportItemBinaryName = binary.Value.BinaryName,
                        UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                        BinaryUid = binary.Value.BinaryUid,
                        CreatedAt = DateTime.UtcNow,
                        ChangedAt = DateTime.UtcNow
                    };
                    await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(db).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Deletes only the link rows between the report item and each binary; the binary rows are
        /// left. Nothing happens while no report item row exists, and a binary with no link is
        /// skipped. The delete object carries only ReportItemBinaryUid, so the match rests on that
        /// field.
        /// </summary>
        private async Task DeleteRemovedDocuments(List<DO_Binary> removed)
        {
            if (ReportItemUid != null)
            {
                foreach (var x in removed)
                {
                    var reportItemBinary = await DAO_ReportItemBinary.GetReportItemDocumentUid(x.BinaryUid, ReportItemUid);
                    if (reportItemBinary != null)
                    {
                        await GlobalKeys.ReportsDatabase.DeleteAsync(new DO_ReportItemBinary()
                        {
                            ReportItemBinaryUid = reportItemBinary.ReportItemBinaryUid
                        }).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the dark icon even for an empty comment, which ClearAnswer then overwrites. With no
        /// row it inserts one holding the comment; otherwise it updates ChangedAt, written inline
        /// as sortable UTC text, and the comment, storing null as empty.
        /// </summary>
        private async Task AgregateItemComment(string comment)
        {
            AgregateIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.agregarDark.png");
            if (ReportItemUid == null)
            {
                ReportItemUid = temporalReportItemUID ?? Guid.NewGuid().ToString();

                var doReportItem = new DO_ReportItem //Create DO_Report Answer - answered questions
                {
                    ReportItemUid = ReportItemUid,
                    ChangedAt = DateTime.UtcNow,
                    CreatedAt = DateTime.UtcNow,
                    Enabled = true,
                    ReportItemComment = comment,
                    ScoreUid = "F95A91CD-EC74-EA11-80F9-0050562E716F",
                    UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                    ReportUid = ReportUid,
                    TemplateItemUid = TemplateItemUid,
                    IsConditional=IsConditional,
                    ConditionalParentUID=ConditionalParentUID,
                    ConditionalParentValue=ConditionalParentValue
                };
                await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(doReportItem).ConfigureAwait(false);
            }
            else
            {
                await GlobalKeys.ReportsDatabase.ExecuteAsync("UPDATE " + nameof(DO_ReportItem) +
                                                          String.Format(" SET {0}='{1}',{2}=? ", "ChangedAt", DateTime.UtcNow.ToString("s"), nameof(DO_ReportItem.ReportItemComment)) +
                                                          "WHERE ReportItemUid=?", comment ?? "", ReportItemUid)
                    .ConfigureAwait(false);
            }
        }
                
        /// <summary>
        /// This class stores no answer value, so there is nothing to save.
        /// </summary>
        public override Task SaveData()
        {
            return Task.CompletedTask;
        }

        public override async Task SaveCommentBD()
        {
            var ReportItem = await DAO_ReportItem.GetReportItemByUID(ReportItemUid);
            string itemComment = "";
            if (!string.IsNullOrEmpty(itemComment))
            {
                if (ReportItem != null)
                {
                    ReportItem.ReportItemComment = itemComment;
                }
                else
                {
                    ReportItem = new DO_ReportItem //Create DO_Report Answer - answered questions
                    {
                        ReportItemUid = ReportItemUid,
                        ChangedAt = DateTime.UtcNow,
                        CreatedAt = DateTime.UtcNow,
                        Enabled = true,
                        ReportItemComment = itemComment,
                        UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                        ReportUid = ReportUid,
                        TemplateItemUid = TemplateItemUid,
                        ScoreUid = "F95A91CD-EC74-EA11-80F9-0050562E716F"
                    };
                }
                await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(ReportItem);
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot wait for the clear. Links are removed before the
        /// files at each BinaryPath are deleted; a null path becomes empty, File.Exists returns
        /// false for it, and it is skipped. Emptying the comment creates an empty report item row
        /// if none existed.
        /// </summary>
        public override async void ClearAnswer()
        {
            var documentsReadDB = await DAO_Binary.GetBinaryByReportItem(ReportItemUid, GlobalKeys.ReportsDatabase);
            List<DO_Binary> documentsWriteDB = new List<DO_Binary>(documentsReadDB);

            await DeleteRemovedDocuments(documentsWriteDB).ConfigureAwait(false);

            foreach (var doc in documentsWriteDB)
            {
                string path = doc.BinaryPath ?? "";
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            await AgregateItemComment(string.Empty).ConfigureAwait(false);
            AgregateIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.agregar.png");
        }

        /// <summary>
        /// true always sets the dark icon. false sets the plain icon only when HasDocument is
        /// false, and otherwise leaves the icon as it is.
        /// </summary>
        public void ChangeState(bool HasAction)
        {
            if (HasAction)
            {
                AgregateIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.agregarDark.png");
                return;
            }
            if (!HasDocument)
            {
                AgregateIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.agregar.png");
            }
        }
    }
}
