/*
 * Drives a screen that creates, edits, changes the state of, closes and deletes an action, stored
 * as a DO_Report flagged IsAction plus one DO_ReportItem per field keyed by a fixed
 * TemplateItemUid. AppearingAsync reads the selection from Shared.Instance and either loads an
 * existing action through LoadAction or only builds the title for a new one. Save, close and
 * delete write to GlobalKeys.ReportsDatabase, copying rows found only in GlobalKeys.SyncDatabase,
 * then pass the report to SendReportManager. CloseWindow clears the shared selection, sets
 * isGoingToCloseActionReport and navigates away, and Disappearing resets the fields only when that
 * flag is set.
 */
using AsyncAwaitBestPractices.MVVM;
using Rg.Plugins.Popup.Services;
using SmartCheck.Base;
using SmartCheck.Common;
using SmartCheck.Features.DocumentsPopup;
using SmartCheck.Features.Popups;
using SmartCheck.Helpers;
using SmartCheck.Localization;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.DOs;
using SmartCheck.Models.VDOs;
using SmartCheck.Services;
using SmartCheck.Services.Files;
using SmartCheck.Services.QR_Reader;
using SmartCheck.Services.Syncronization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SmartCheck.Features.Acciones
{
    public class ActionViewModel : BaseTemplateViewModel
    {
        private string actionTitleZone;
        private string actionTitleTemplate;
        private string actionName;
        private string responsible;
        private string executor;
        private DateTime? actionestimatedDate;
        private DateTime? actionexecutionDate;
        private string actiondescription;
        private string state;
        private bool canDelete;
        /// <summary>
        /// Subscription to the shared close-action stream, created in AppearingAsync and disposed
        /// only in ClearFields, so it lives until the screen is really closed.
        /// </summary>
        private IDisposable OnCloseActionSubscription;
        /// <summary>
        /// Declared for a scanning subscription, but nothing in this class assigns it.
        /// </summary>
        private IDisposable OnIsScanningSubscription;
        /// <summary>
        /// Set by CloseWindow and OnBackButtonPress. Disappearing clears the fields and the sync
        /// subscription only while it is true, which tells a real close apart from leaving the page
        /// for a popup or the scanner.
        /// </summary>
        private bool isGoingToCloseActionReport;
        private Color deleteBackgroundColor;
        private bool Load { get; set; } = true;
        /// <summary>
        /// The icons are read once from embedded resources when the view model is built and bound
        /// by the view through the properties below.
        /// </summary>
        private CustomStreamImageSource closedIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.closedIcon.png");
        private CustomStreamImageSource openedIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.openedIcon.png");
        private CustomStreamImageSource executingIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.executingIcon.png");
        /// <summary>
        /// Starts as the empty "add" icon. AppearingAsync, LoadAction and AgregateDocuments switch
        /// it to the completed variant whenever the document list has at least one entry.
        /// </summary>
        private CustomStreamImageSource agregateIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.agregarIconLarge.png");
        /// <summary>
        /// Builds the commands and the document collections. The collections must exist before
        /// AppearingAsync reads BinaryList.Count and before SaveData reads removed_document.Count.
        /// </summary>
        public ActionViewModel()
        {
            OnSaveCommand = new AsyncCommand(SaveAction);
            // Delete is guarded by CanExecute, which returns CanDelete, so the button stays
            // disabled until an existing action has been selected.
            OnDeleteCommand = new AsyncCommand(DeleteAction, this.CanExecute);
            OnChangeCommand = new Command<string>(ChangeState);
            AgregateDocumentsCommand = new AsyncCommand(AgregateDocuments);
            OnCancelCommand = new AsyncCommand(CloseAction);
            added_document = new Dictionary<string, DO_Binary>();
            removed_document = new List<DO_Binary>();
            BinaryList = new ObservableCollection<DO_Binary>();
        }
        public string ActionTitleZone
        {
            get => actionTitleZone;
            set => SetProperty(ref actionTitleZone, value);
        }
        public string ActionTitleTemplate
        {
            get => actionTitleTemplate;
            set => SetProperty(ref actionTitleTemplate, value);
        }
        /// <summary>
        /// Null means the action has not been saved yet. SaveData uses this to pick between insert
        /// and update, and it assigns a new uppercase GUID on the first save.
        /// </summary>
        public string ActionUid { get; set; }
        public string ActionId { get; set; }
        public string ActionName
        {
            get => actionName;
            set => SetProperty(ref actionName, value);
        }
        public string Responsible
        {
            get => responsible;
            set => SetProperty(ref responsible, value);
        }
        public string Executor
        {
            get => executor;
            set => SetProperty(ref executor, value);
        }
        public DateTime? ActionEstimatedDate
        {
            get => actionestimatedDate;
            set => SetProperty(ref actionestimatedDate, value);
        }
        public DateTime? ActionExecutionDate
        {
            get => actionexecutionDate;
            set => SetProperty(ref actionexecutionDate, value);
        }
        public string ActionDescription
        {
            get => actiondescription;
            set => SetProperty(ref actiondescription, value);
        }
        public string State
        {
            get => state;
            set => SetProperty(ref state, value);
        }
        /// <summary>
        /// The setter also raises CanExecuteChanged on OnDeleteCommand, so the delete button
        /// refreshes its enabled state whenever this value changes.
        /// </summary>
        public bool CanDelete
        {
            get => canDelete;
            set
            {
                SetProperty(ref canDelete, value);
                OnDeleteCommand.RaiseCanExecuteChanged();
            }
        }
        public string TemplateItemUid { get; set; }
        public string ItemStyleUid { get; set; }
        public string ReportItemUid { get; set; }
        /// <summary>
        /// The ItemDocument properties describe a single document that ShowItemDocument opens, or
        /// downloads when it is not yet on disk.
        /// </summary>
        public string ItemDocumentPath { get; set; }
        public string ItemDocumentUrl { get; set; }
        public string ItemDocumentName { get; set; }
        public string ItemDocumentExt { get; set; }
        public string ItemDocumentUid { get; set; }
        public CustomStreamImageSource IconInfoSource { get; set; }
        public bool HasDocument { get; set; }
        /// <summary>
        /// LoadAction and ClearFields replace this collection, while AgregateDocuments edits it in
        /// place. The setter raises no change notification, so LoadAction raises one by hand.
        /// </summary>
        public ObservableCollection<DO_Binary> BinaryList { get; set; }
        /// <summary>
        /// Holds the action loaded by LoadAction. AppearingAsync runs its setup only while this is
        /// null, and the sync callback reloads only while it is set.
        /// </summary>
        public VDO_Action ActionSelected { get; set; }
        public bool ActionSaved { get; set; }
        public string ReportItemUidAction { get; set; }
        /// <summary>
        /// True while the documents popup is open. AppearingAsync and Disappearing both skip their
        /// work in that case, so leaving the page for the popup neither reloads nor clears the
        /// action.
        /// </summary>
        public bool openDocument { get; set; }
        /// <summary>
        /// Documents picked in the popup and waiting to be saved. AgregateDocuments replaces the
        /// whole dictionary on each popup use, and SaveData writes only its values.
        /// </summary>
        private Dictionary<string, DO_Binary> added_document { get; set; }
        /// <summary>
        /// Documents removed in the popup and waiting to be saved. DeleteRemovedDocuments consumes
        /// this list during SaveData.
        /// </summary>
        private List<DO_Binary> removed_document { get; set; }
        /// <summary>
        /// Passed to OnCloseActionDelegate when returning to the template. It is true when an
        /// existing action was opened or the action was saved, and false after a delete.
        /// </summary>
        private bool hasAction { get; set; }
        /// <summary>
        /// Copied from Shared.Instance.FromTemplate. CloseWindow uses it to choose between
        /// returning to the template checklist and returning to the action list.
        /// </summary>
        public bool fromTemplate { get; set; }
        public bool isScanning { get; set; }
        public Color DeleteBackgroundColor
        {
            get => deleteBackgroundColor;
            set
            {
                SetProperty(ref deleteBackgroundColor, value);
            }
        }
        /// <summary>
        /// Predicate for OnDeleteCommand. It reflects CanDelete, whose setter raises
        /// CanExecuteChanged.
        /// </summary>
        private bool CanExecute(object x)
        {
            return CanDelete;
        }
        /// <summary>
        /// The setup runs only on a fresh entry: not after a document popup, not during QR
        /// scanning, and not while an action is still loaded. Each fresh entry subscribes again to
        /// the close-action and end-of-sync streams.
        /// </summary>
        public override Task AppearingAsync()
        {
            if (!openDocument && !QR_Reader.IsScanningQR() && ActionSelected == null)
            {
                OnCloseActionSubscription = Shared.Instance.OnCloseAction_Observ.Subscribe(OnBackButtonPress);
                // Captured here so that SaveData can later link this checklist item to a newly
                // created action.
                ReportItemUid = Shared.Instance.ReportItemUidSelected;
                SyncEndSubcription = SyncManagerAppProcces.Instance.OnFinishedSyncObserv.Subscribe(OnEndSyncDownloadProcess);
                fromTemplate = Shared.Instance.FromTemplate;
                // Keeps the add icon in step with documents already held in the list when the page
                // opens.
                if (BinaryList.Count == 0)
                {
                    AgregateIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.agregarIconLarge.png");
                }
                else
                {
                    AgregateIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.agregarIconLargeCompleted.png");
                }
                openDocument = false;
                // Only an action chosen from elsewhere can be deleted. A new, unsaved action keeps
                // the delete button disabled and gray, and the button turns red when deletion is
                // possible.
                this.CanDelete = Shared.Instance.VDOActionSelected != null;
                hasAction = Shared.Instance.VDOActionSelected != null;
                this.DeleteBackgroundColor = CanDelete ? Color.FromHex("#FF0000") : Color.Gray;
                if (Shared.Instance.VDOActionSelected != null)
                {
                    LoadUIPage();
                }
                else
                {
                    // For a new action, only the title is filled in, from the zone and template
                    // chosen in Shared.Instance. SaveData later uses the same two selections for
                    // ZoneUid and TemplateUid.
                    ActionTitleZone = Shared.Instance.ZoneSelected.ZoneName + " > ";
                    ActionTitleTemplate = Shared.Instance.VDOTemplateSelected.TemplateName;
                }
            }
            // Reset on every appearance, so a close flag left from an earlier visit cannot make
            // the next trip to a popup or the scanner wipe the fields.
            isGoingToCloseActionReport = false;
            return base.AppearingAsync();
        }
        /// <summary>
        /// Runs when the sync manager reports completion. If an action is loaded, it is read again
        /// from the database, so the fields on screen are replaced by the stored values.
        /// </summary>
        private async void OnEndSyncDownloadProcess(bool isFinished)
        {
            if (isFinished)
            {
                if (ActionSelected != null)
                {
                    LoadUIPage();
                }
            }
        }
        /// <summary>
        /// The fields are cleared and the sync subscription disposed only when the page is closing
        /// for good, meaning isGoingToCloseActionReport is set and no document or scan is in
        /// progress.
        /// </summary>
        public override async void Disappearing()
        {
            if (!openDocument && !QR_Reader.IsScanningQR())
            {
                if (isGoingToCloseActionReport)
                {
                    ClearFields();
                    SyncEndSubcription.Dispose();
                    isGoingToCloseActionReport = false;
                    // IsRunningLoading is reset on the main thread, because CloseWindow and
                    // SaveData can leave it true just before navigating away.
                    Device.BeginInvokeOnMainThread(() => { IsRunningLoading = false; });
                }
            }
            base.Disappearing();
        }
        public CustomStreamImageSource ClosedIcon
        {
            get => closedIcon;
            set
            {
                closedIcon = value;
                OnPropertyChanged("ClosedIcon");
            }
        }
        public CustomStreamImageSource OpenedIcon
        {
            get => openedIcon;
            set
            {
                openedIcon = value;
                OnPropertyChanged("OpenedIcon");
            }
        }
        public CustomStreamImageSource ExecutingIcon
        {
            get => executingIcon;
            set
            {
                executingIcon = value;
                OnPropertyChanged("ExecutingIcon");
            }
        }
        public CustomStreamImageSource AgregateIcon
        {
            get => agregateIcon;
            set
            {
                agregateIcon = value;
                OnPropertyChanged("AgregateIcon");
            }
        }
        /// <summary>
        /// Lets AppearingAsync and the sync callback start a load without awaiting it. LoadAction
        /// catches its own exceptions, so none escape from this async void method.
        /// </summary>
        private async void LoadUIPage()
        {
            await LoadAction();
        }
        /// <summary>
        /// Fetches the action by the ReportUid of the shared selection and copies its fields into
        /// the bindable properties, then loads its documents. If no action is found, the screen
        /// closes and an alert is shown. If an exception occurs, an alert is shown and then the
        /// screen closes. In both cases the finally block clears the loading indicator.
        /// </summary>
        private async Task LoadAction()
        {
            try
            {
                IsRunningLoading = true;
                ActionSelected = await DAO_Action.GetActionByUid(Shared.Instance.VDOActionSelected.ReportUid);
                if (ActionSelected != null)
                {
                    await LoadTitle();
                    ActionUid = ActionSelected.ReportUid;
                    ActionName = ActionSelected.ActionName;
                    Responsible = ActionSelected.ActionResponsible;
                    Executor = ActionSelected.ActionExecutor;
                    ActionEstimatedDate = ActionSelected.ActionEstimatedDate;
                    ActionExecutionDate = ActionSelected.ActionExecutionDate;
                    ActionDescription = ActionSelected.ActionDescription;
                    State = ActionSelected.State;
                    DO_Report report = await DAO_Report.GetReportByUid(ActionSelected.ReportUid, GlobalKeys.ReportsDatabase);
                    List<DO_Binary> binaries = await DAO_ActionBinary.GetActionsBinary(ActionSelected.ReportUid);
                    // A new collection is built from the stored binaries, and the change is
                    // announced manually because BinaryList is an auto-property.
                    BinaryList = new ObservableCollection<DO_Binary>(binaries);
                    OnPropertyChanged("BinaryList");
                    if (BinaryList.Count == 0)
                    {
                        AgregateIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.agregarIconLarge.png");
                    }
                    else
                    {
                        AgregateIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.agregarIconLargeCompleted.png");
                    }
                }
                else
                {
                    await CloseWindow();
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_ErrorLoadingActionDB, AppResources.txt_Accept);
                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Excepción controlada en Acciones/ActionView: " + ex.Message);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_ErrorLoadingAction, AppResources.txt_Accept);
                });
                await CloseWindow();
            }
            finally
            {
                IsRunningLoading = false;
            }
        }
        /// <summary>
        /// The null-conditional reads tolerate a template that cannot be found: the zone title then
        /// becomes " &gt; " and the template title null.
        /// </summary>
        private async Task LoadTitle()
        {
            var templateZoneNames = await DAO_Template.GetTemplateNameByTemplateUid(ActionSelected.TemplateUid);
            ActionTitleZone = templateZoneNames?.ZoneName + " > ";
            ActionTitleTemplate = templateZoneNames?.TemplateName;

        }
        public AsyncCommand OnCancelCommand { get; set; }
        /// <summary>
        /// Cierra la ventana de la creacion de la accion actual
        /// </summary>
        private async Task CloseAction()
        {
            try
            {
                // IsBusy stops a second tap from running the close while the first is still in
                // progress, and the finally block resets it.
                if (!IsBusy)
                {
                    IsRunningLoading = true;

                    IsBusy = true;

                    // Only an action whose State is set and differs from the constant written
                    // below is updated. A null State, as on an unsaved action, or a State already
                    // equal to that constant goes straight to CloseWindow.
                    if (State != null && State != "209104F5-FB85-EA11-80F9-0050562E716F")
                    {
                        DO_Report actionReport = await DAO_Report.GetReportByUid(ActionSelected?.ReportUid, GlobalKeys.ReportsDatabase);
                        // A report missing from the reports database exists only in the sync
                        // database. Its items are copied over first, so that the UPDATE below
                        // finds the state row to change.
                        if (actionReport == null)
                        {
                            actionReport = await DAO_Report.GetReportByUid(ActionSelected?.ReportUid, GlobalKeys.SyncDatabase);
                            if (actionReport != null)
                            {
                                // se traen todos los items
                                var items = await DAO_ReportItem.GetReportItems(ActionSelected?.ReportUid, GlobalKeys.SyncDatabase);
                                foreach (var item in items)
                                {
                                    // los pasamos a la BD de escritura con el valor de completada
                                    await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(item).ConfigureAwait(false);
                                }
                            }
                        }
                        if (actionReport != null)
                        {
                            // The report is stamped and written to the reports database, which
                            // covers the case where it had only been found in the sync database.
                            actionReport.ChangedAt = DateTime.UtcNow;
                            await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(actionReport).ConfigureAwait(false);

                            // Writes the constant into the item whose TemplateItemUid is the one
                            // MapAnswerToReportItem maps to State. The parameters bind in order:
                            // the current UTC time for ChangedAt, then ActionUid for ReportUid.
                            string query = $"UPDATE DO_ReportItem " +
                     $"SET {nameof(DO_ReportItem.ChangedAt)}=?, {nameof(DO_ReportItem.AnswerValue)}='209104F5-FB85-EA11-80F9-0050562E716F' " +
                     $"WHERE TemplateItemUid='D44BAA48-BC5E-49B2-801C-5803733AE1BF' AND ReportUid=?";
                            await GlobalKeys.ReportsDatabase.ExecuteAsync(query, DateTime.UtcNow, ActionUid).ConfigureAwait(false);

                            // When online the report is sent at once. Otherwise it is marked
                            // Pending and written again, so it can be sent later.
                            if (GlobalKeys.Online)
                            {
                                await SendReportManager.Instance.SendReport(actionReport).ConfigureAwait(false);
                            }
                            else
                            {
                                actionReport.Pending = true;
                                await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(actionReport).ConfigureAwait(false);
                            }
                        }
                    }
                    // Reached whether or not anything was updated, so the close button always
                    // leaves the screen unless an exception occurs first.
                    await CloseWindow();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Excepción controlada en Acciones/ActionView: " + e.Message);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_ErrorClosingAction, AppResources.txt_Accept);
                });
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Runs its body on the main thread with BeginInvokeOnMainThread, so the returned task
        /// completes before the navigation does. It clears the shared selection, so the next
        /// AppearingAsync treats the page as new, and sets the close flag for Disappearing.
        /// </summary>
        public async Task CloseWindow()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Shared.Instance.VDOActionSelected = null;
                Shared.Instance.ReportItemUidSelected = null;
                isGoingToCloseActionReport = true;
                // When opened from a template, the close and open-document delegates are notified
                // before navigating back to the template checklist. Otherwise the app returns to
                // the action list.
                if (fromTemplate)
                {
                    Shared.Instance.OnCloseActionDelegate?.Invoke(hasAction);
                    Shared.Instance.OnOpenDocumentActionDelegate?.Invoke(true);
                    await Shell.Current.GoToAsync("//ContentApp/ChecklistTemplates/TemplateChecklist");
                }
                else
                {
                    await Shell.Current.GoToAsync("//ContentApp/ListActions");
                }
            });
        }
        /// <summary>
        /// Handler for the shared close-action stream. It only sets the close flag so that
        /// Disappearing resets the page, and the boolean it receives is not used.
        /// </summary>
        private void OnBackButtonPress(bool obj)
        {
            isGoingToCloseActionReport = true;
        }
        public AsyncCommand OnDeleteCommand { get; set; }
        /// <summary>
        /// Runs the confirmation and the deletion on the main thread. Any exception thrown by
        /// either is shown as a deletion error alert.
        /// </summary>
        private async Task DeleteAction()
        {
            try
            {
                await Device.InvokeOnMainThreadAsync(delete);
            }
            catch (Exception e)
            {
                Console.WriteLine("Excepción controlada en Acciones/ActionView: " + e.Message);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_ErrorDeletingAction, AppResources.txt_Accept);
                });
            }

            async Task delete()
            {
                // The loading indicator is turned on after the dialog closes, whatever the answer.
                // It is turned off again only when the user cancels.
                bool response = await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_DeleteAction, AppResources.txt_Accept, AppResources.txt_Cancel);
                IsRunningLoading = true;
                if (response)
                {
                    DO_Report actionReport = await DAO_Report.GetReportByUid(ActionSelected?.ReportUid, GlobalKeys.ReportsDatabase);
                    // An action found in the reports database is deleted there directly. Otherwise
                    // it exists only in the sync database, so a disabled copy of the report, of
                    // its items and of its document links is written to the reports database, and
                    // then the report is sent.
                    if (actionReport != null)
                    {
                        await GlobalKeys.ReportsDatabase.DeleteAsync(actionReport);
                    }
                    else
                    {
                        actionReport = await DAO_Report.GetReportByUid(ActionSelected?.ReportUid, GlobalKeys.SyncDatabase);
                        actionReport.Enabled = false;
                        await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(actionReport).ConfigureAwait(false);

                        // segun el report, trae los itemsque tengan como action esa accion. ya se que la actionv no tiene un caso de report dentro
                        var items = await DAO_ReportItem.GetReportItems(ActionSelected?.ReportUid, GlobalKeys.SyncDatabase);
                        // recorremos todos los items encontrados y los anulamos en la bs de datos de escritura

                        foreach (var item in items)
                        {
                            item.Enabled = false;
                            await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(item).ConfigureAwait(false);
                        }

                        var documents_actions = await DAO_ActionBinary.GetActionsBinaryByReportUid(ActionSelected?.ReportUid, GlobalKeys.SyncDatabase);
                        foreach (var document in documents_actions)
                        {
                            document.Enabled = false;
                            await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(document).ConfigureAwait(false);
                        }
                        await SendReportManager.Instance.SendReport(actionReport).ConfigureAwait(false);
                    }
                    // Cleared so that OnCloseActionDelegate reports that the template no longer
                    // has an action.
                    hasAction = false;
                    await CloseWindow();
                }
                else
                {
                    IsRunningLoading = false;
                }
            }
        }
        public AsyncCommand OnSaveCommand { get; set; }
        /// <summary>
        /// Command target for OnSaveCommand. It simply awaits SaveData.
        /// </summary>
        private async Task SaveAction()
        {
            await SaveData();
        }
        public async Task SaveData()
        {
            try
            {
                // A name is required. Without one, the user is alerted and nothing is written.
                if (!string.IsNullOrEmpty(ActionName))
                {
                    IsRunningLoading = true;
                    //Si la acción no existe, la agrego
                    DO_Report ActionToSave = new DO_Report();
                    // A null ActionUid means a new action: a report and its item rows are created.
                    // Otherwise the stored report and its items are updated.
                    if (ActionUid == null)
                    {
                        //Se crea acción nueva
                        ActionUid = Guid.NewGuid().ToString().ToUpper();
                        ActionToSave = new DO_Report
                        {
                            ReportUid = ActionUid,
                            ChangedAt = DateTime.UtcNow,
                            CreatedAt = DateTime.UtcNow,
                            Enabled = true,
                            ReportName = ActionName ?? string.Empty,
                            ReportDescription = ActionDescription,
                            StatusUid = "DB9DEC25-EB74-EA11-80F9-0050562E716F",
                            UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                            TemplateUid = Shared.Instance.VDOTemplateSelected.TemplateUid,
                            ZoneUid = Shared.Instance.ZoneSelected.ZoneUid,
                            IsAction = true,
                            Pending = !GlobalKeys.Online
                        };

                        await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(ActionToSave).ConfigureAwait(false);
                        // Links the checklist item captured in AppearingAsync to the new action.
                        // If ReportItemUid is null, the comparison with NULL matches no row and
                        // nothing is linked.
                        string query = "UPDATE DO_ReportItem SET ActionUid=? WHERE ReportItemUid=?";

                        await GlobalKeys.ReportsDatabase.ExecuteAsync(query, ActionUid, ReportItemUid).ConfigureAwait(false);
                        await SaveReportItems(ActionUid, true);
                    }
                    else
                    {
                        //Si la acción existe, se modifica
                        ActionToSave = await DAO_Action.GetReportActionByUid(ActionUid);
                        ActionToSave.ChangedAt = DateTime.UtcNow;
                        ActionToSave.ReportName = ActionName;
                        ActionToSave.ReportDescription = ActionDescription;
                        ActionToSave.StatusUid = "DB9DEC25-EB74-EA11-80F9-0050562E716F";
                        ActionToSave.Pending = !GlobalKeys.Online;
                        await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(ActionToSave).ConfigureAwait(false);
                        await SaveReportItems(ActionUid, false);
                    }

                    // se guardan los documentos nuevos que se agregaron.
                    await AgregateAddedDocuments(added_document).ConfigureAwait(false);

                    //Si se seleccionaron documentos a eliminar, se eliminan
                    if (removed_document.Count > 0)
                    {
                        // Runs after the report and items are written. Errors inside
                        // DeleteRemovedDocuments are only logged, so the save still finishes and
                        // reports success.
                        await DeleteRemovedDocuments(removed_document).ConfigureAwait(false);
                    }

                    // Only sends when online. An offline save relies on the Pending flag set
                    // above.
                    if (GlobalKeys.Online)
                    {
                        await SendReportManager.Instance.SendReport(ActionToSave).ConfigureAwait(false);
                    }

                    // The success alert is shown before closing. hasAction is set so the template
                    // screen is told an action now exists.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, $"{AppResources.txt_ActionCompleted}", AppResources.txt_Accept);
                        hasAction = true;
                        IsRunningLoading = true;
                        await CloseWindow();
                    });
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention,AppResources.txt_ObligatoryActionNameNotAnswered, AppResources.txt_Accept);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Excepción controlada en Acciones/ActionView: " + e.Message);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_ErrorSavingAction, AppResources.txt_Accept);
                    await CloseWindow();
                });
            }
        }
        /// <summary>
        /// Stores each action field as a DO_ReportItem keyed by TemplateItemUid. A new action gets
        /// seven fresh rows with lowercase GUIDs. An existing action has its rows read from the
        /// reports database, or from the sync database when the reports database has none. Their
        /// answers are overwritten through MapAnswerToReportItem and written to the reports
        /// database.
        /// </summary>
        public async Task SaveReportItems(string actionUidReportItems, bool isNewAction)
        {
            var reportItems = new List<DO_ReportItem>();
            // si no es una nueva accion, no toca guardar los 6 iniciales, 
            // solo guardar desde el que ya tiene uid
            // y sacar el primer uid de cada una de estas preguntas
            if (!isNewAction)
            {
                // The sync database is consulted only when the reports database returns zero rows.
                // If some rows are already present, only those are updated.
                reportItems = await DAO_Action.GetActionsItems(actionUidReportItems, GlobalKeys.ReportsDatabase);
                if (reportItems.Count == 0)
                {
                    reportItems = await DAO_Action.GetActionsItems(actionUidReportItems, GlobalKeys.SyncDatabase);
                }
                foreach (DO_ReportItem reportItem in reportItems)
                {
                    await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(MapAnswerToReportItem(reportItem)).ConfigureAwait(false);
                }
            }
            else
            {
                // Each of the seven rows repeats the user, organization, ScoreUid and timestamps,
                // and differs only in TemplateItemUid and AnswerValue.
                reportItems.Add(new DO_ReportItem
                {
                    ReportItemUid = Guid.NewGuid().ToString(),
                    ReportUid = actionUidReportItems,
                    TemplateItemUid = "CC79E7F2-A3E4-4597-AE15-A0CB32ECBC10",
                    AnswerValue = ActionName,
                    IsAction = true,
                    UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                    OrganizationUid = GlobalKeys.UserAuth.UserAuthServicios.OrganizationUid,
                    ScoreUid = "F95A91CD-EC74-EA11-80F9-0050562E716F",
                    ChangedAt = DateTime.UtcNow,
                    CreatedAt = DateTime.UtcNow,
                });
                reportItems.Add(new DO_ReportItem
                {
                    ReportItemUid = Guid.NewGuid().ToString(),
                    ReportUid = actionUidReportItems,
                    TemplateItemUid = "DB2FD5DF-2F66-4F04-92B1-171D5BCA44DC",
                    AnswerValue = ActionDescription,
                    IsAction = true,
                    UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                    OrganizationUid = GlobalKeys.UserAuth.UserAuthServicios.OrganizationUid,
                    ScoreUid = "F95A91CD-EC74-EA11-80F9-0050562E716F",
                    ChangedAt = DateTime.UtcNow,
                    CreatedAt = DateTime.UtcNow,
                });
                // The dates are stored as formatted text. A null date gives a null answer.
                reportItems.Add(new DO_ReportItem
                {
                    ReportItemUid = Guid.NewGuid().ToString(),
                    ReportUid = actionUidReportItems,
                    TemplateItemUid = "C02244EF-1FA8-4C5A-A53D-E82EE8B5C9D3",
                    AnswerValue = ActionEstimatedDate?.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    IsAction = true,
                    UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                    OrganizationUid = GlobalKeys.UserAuth.UserAuthServicios.OrganizationUid,
                    ScoreUid = "F95A91CD-EC74-EA11-80F9-0050562E716F",
                    ChangedAt = DateTime.UtcNow,
                    CreatedAt = DateTime.UtcNow,
                });
                reportItems.Add(new DO_ReportItem
                {
                    ReportItemUid = Guid.NewGuid().ToString(),
                    ReportUid = actionUidReportItems,
                    TemplateItemUid = "45BD6B96-FF85-4A9B-9C8A-92EAB8C8986A",
                    AnswerValue = ActionExecutionDate?.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    IsAction = true,
                    UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                    OrganizationUid = GlobalKeys.UserAuth.UserAuthServicios.OrganizationUid,
                    ScoreUid = "F95A91CD-EC74-EA11-80F9-0050562E716F",
                    ChangedAt = DateTime.UtcNow,
                    CreatedAt = DateTime.UtcNow,
                });
                reportItems.Add(new DO_ReportItem
                {
                    ReportItemUid = Guid.NewGuid().ToString(),
                    ReportUid = actionUidReportItems,
                    TemplateItemUid = "9544A27D-DCE2-4B80-82B6-624E042F5667",
                    AnswerValue = Executor,
                    IsAction = true,
                    UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                    OrganizationUid = GlobalKeys.UserAuth.UserAuthServicios.OrganizationUid,
                    ScoreUid = "F95A91CD-EC74-EA11-80F9-0050562E716F",
                    ChangedAt = DateTime.UtcNow,
                    CreatedAt = DateTime.UtcNow,
                });
                reportItems.Add(new DO_ReportItem
                {
                    ReportItemUid = Guid.NewGuid().ToString(),
                    ReportUid = actionUidReportItems,
                    TemplateItemUid = "D6A6312A-D0AB-43AE-AFDB-817EA179ABBA",
                    AnswerValue = Responsible,
                    IsAction = true,
                    UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                    OrganizationUid = GlobalKeys.UserAuth.UserAuthServicios.OrganizationUid,
                    ScoreUid = "F95A91CD-EC74-EA11-80F9-0050562E716F",
                    ChangedAt = DateTime.UtcNow,
                    CreatedAt = DateTime.UtcNow,
                });
                // When no state has been chosen, the state row takes the same constant that
                // SaveData writes into StatusUid.
                reportItems.Add(new DO_ReportItem
                {
                    ReportItemUid = Guid.NewGuid().ToString(),
                    ReportUid = actionUidReportItems,
                    TemplateItemUid = "D44BAA48-BC5E-49B2-801C-5803733AE1BF",
                    AnswerValue = State ?? "DB9DEC25-EB74-EA11-80F9-0050562E716F",
                    IsAction = true,
                    UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                    OrganizationUid = GlobalKeys.UserAuth.UserAuthServicios.OrganizationUid,
                    ScoreUid = "F95A91CD-EC74-EA11-80F9-0050562E716F",
                    ChangedAt = DateTime.UtcNow,
                    CreatedAt = DateTime.UtcNow,
                });

                foreach (var item in reportItems)
                {
                    await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(item).ConfigureAwait(false);
                }
            }
        }
        /// <summary>
        /// Edits the given row in place and returns it. A TemplateItemUid not listed here passes
        /// through unchanged. Unlike the new-action path, a null State is written as null.
        /// </summary>
        private DO_ReportItem MapAnswerToReportItem(DO_ReportItem reportItem)
        {
            switch (reportItem.TemplateItemUid)
            {
                case "CC79E7F2-A3E4-4597-AE15-A0CB32ECBC10":
                    reportItem.AnswerValue = ActionName;
                    break;

                case "DB2FD5DF-2F66-4F04-92B1-171D5BCA44DC":
                    reportItem.AnswerValue = ActionDescription;
                    break;

                case "C02244EF-1FA8-4C5A-A53D-E82EE8B5C9D3":
                    reportItem.AnswerValue = ActionEstimatedDate?.ToString("yyyy-MM-dd HH:mm:ss.fff"); ;
                    break;

                case "45BD6B96-FF85-4A9B-9C8A-92EAB8C8986A":
                    reportItem.AnswerValue = ActionExecutionDate?.ToString("yyyy-MM-dd HH:mm:ss.fff"); ;
                    break;

                case "9544A27D-DCE2-4B80-82B6-624E042F5667":
                    reportItem.AnswerValue = Executor;
                    break;

                case "D6A6312A-D0AB-43AE-AFDB-817EA179ABBA":
                    reportItem.AnswerValue = Responsible;
                    break;

                case "D44BAA48-BC5E-49B2-801C-5803733AE1BF":
                    reportItem.AnswerValue = State;
                    break;
            }

            return reportItem;
        }
        public Command<string> OnChangeCommand { get; set; }
        /// <summary>
        /// Bound to the state buttons. It only changes State, which is stored by SaveData or
        /// checked by CloseAction.
        /// </summary>
        private void ChangeState(string stateSelected)
        {
            this.State = stateSelected;
        }
        public IAsyncCommand ShowItemDocumentCommand { get; set; }
        /// <summary>
        /// The shared busy flag blocks a second open from this or any other screen that checks it,
        /// and the finally block always releases it. An existing file opens in the image popup when
        /// its lowercased path contains jpg, jpeg or png, and in the system launcher otherwise.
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
                    //Se verifica si el documento ya fue descargado y existe en la ruta
                    if (ItemDocumentPath.ToLower().Contains("jpg") || ItemDocumentPath.ToLower().Contains("jpeg") || ItemDocumentPath.ToLower().Contains("png"))
                    {
                        //Se muestra en popUp si el documento es imagen
                        await PopupNavigation.Instance.PushAsync(new Popups.ImageViewerPopUp(ItemDocumentPath, true), true);
                    }
                    else
                    {
                        await Launcher.OpenAsync(new OpenFileRequest() { File = new ReadOnlyFile(ItemDocumentPath) });
                    }
                }
                else
                {
                    // When the file is missing, the expected path is set first and the download
                    // popup is shown. For example, name "report" and extension "pdf" give the app
                    // storage folder followed by "/report.pdf".
                    ItemDocumentPath = FileManager.Instance.GetAppStorage() + "/" + ItemDocumentName + "." + ItemDocumentExt;
                    DocumentDownloadPopup documentDownloadPopup = new DocumentDownloadPopup(ItemDocumentName, ItemDocumentUrl, ItemDocumentExt, ItemDocumentUid, null)
                    {
                        CloseWhenBackgroundIsClicked = false
                    };
                    await PopupNavigation.Instance.PushAsync(documentDownloadPopup, true);
                }
                }
                finally
                {
                    Shared.Instance.IsBusyFromReportActions = false;
                }
            }
        }
        public IAsyncCommand AgregateDocumentsCommand { get; set; }
        /// <summary>
        /// Opens the documents popup on the current list and receives the added and removed
        /// documents, which replace any earlier pending sets. These are applied to the list and
        /// later saved by SaveData. openDocument stays true while the popup is open, so the page
        /// lifecycle does not reset the action.
        /// </summary>
        private async Task AgregateDocuments()
        {
            try
            {
                if (!Shared.Instance.IsBusyFromReportActions)
                {
                    openDocument = true;
                    Shared.Instance.IsBusyFromReportActions = true;
                    // This is the same instance as BinaryList, so the adds and removes below show
                    // up in the bound list straight away.
                    var documentsWriteDB = BinaryList;
                    var (added, removed) = await DocumentsListPopup.ManageDocumentsActions(documentsWriteDB, ActionUid);
                    added_document = added;
                    removed_document = removed;
                    foreach (var document in added_document.Values)
                    {
                        // The Contains checks stop a document from being added twice or removed
                        // when it is absent.
                        if (!documentsWriteDB.Contains(document))
                        {
                            documentsWriteDB.Add(document);
                        }
                    }
                    foreach (var document in removed_document)
                    {
                        if (documentsWriteDB.Contains(document))
                        {
                            documentsWriteDB.Remove(document);
                        }
                    }
                    if (documentsWriteDB.Count == 0)
                    {
                        AgregateIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.agregarIconLarge.png");
                    }
                    else
                    {
                        AgregateIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.agregarIconLargeCompleted.png");
                    }
                    openDocument = false;
                    Shared.Instance.IsBusyFromReportActions = false; ;
                }
            }
            catch (Exception e)
            {
                // The flags are reset here as well, because they are not reset in a finally block
                // and would otherwise block later opens.
                openDocument = false;
                Shared.Instance.IsBusyFromReportActions = false;
                Console.WriteLine("Excepción controlada en Acciones/ActionView: " + e.Message);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_ErrorSavingAction, AppResources.txt_Accept);
                });
            }
        }
        /// <summary>
        /// Guarda la los documentos agregados en la BD de escritura
        /// </summary>
        /// <returns></returns>
        private async Task AgregateAddedDocuments(Dictionary<string, DO_Binary> added)
        {
            // For each added document, a new link row with an uppercase GUID ties the binary to
            // ActionUid, and the binary itself is also stored. An empty dictionary writes nothing.
            foreach (var doc in added)
            {
                DO_ReportBinary itemDocument = new DO_ReportBinary
                {
                    ReportBinaryUid = Guid.NewGuid().ToString().ToUpper(),
                    ReportUid = this.ActionUid,
                    ReportBinaryName = doc.Value.BinaryName,
                    BinaryUid = doc.Value.BinaryUid,
                    UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                    CreatedAt = DateTime.UtcNow,
                    ChangedAt = DateTime.UtcNow
                };
                await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(itemDocument).ConfigureAwait(false);
                await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(doc.Value).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Elimina los documentos que fueron borrados, o los anula en la base de datos de escritura en caso de que ya se encuentren en la 
        /// base de datos de lectura
        /// </summary>
        /// <returns></returns>
        private async Task DeleteRemovedDocuments(List<DO_Binary> removed)
        {
            try
            {
                // Nothing happens without an ActionUid. SaveData always assigns one before calling
                // this method.
                if (ActionUid != null)
                {
                    foreach (DO_Binary removedDocument in removed)
                    {

                        var reportBinaryOnWriteDB = await DAO_ActionBinary.GetActionDocumentUid(removedDocument.BinaryUid, ActionUid, GlobalKeys.ReportsDatabase);

                        // A link present in the reports database was created locally and is
                        // deleted outright. One found only in the sync database is copied over
                        // disabled, together with its binary, so the removal can be sent. A
                        // document found in neither database is ignored.
                        if (reportBinaryOnWriteDB != null)
                        {
                            await GlobalKeys.ReportsDatabase.DeleteAsync(reportBinaryOnWriteDB);
                        }
                        else
                        {
                            var reportBinary = await DAO_ActionBinary.GetActionDocumentUid(removedDocument.BinaryUid, ActionUid, GlobalKeys.SyncDatabase);
                            if (reportBinary != null)
                            {
                                reportBinary.Enabled = false;
                                reportBinary.ChangedAt = DateTime.UtcNow;
                                await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(reportBinary);

                                removedDocument.ChangedAt = DateTime.UtcNow;
                                removedDocument.Enabled = false;
                                await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(removedDocument);
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged, so a failed removal does not stop SaveData.
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// limpia los campos 
        /// </summary>
        public void ClearFields()
        {
            // Returns the page to the new-action state. The close-action subscription is disposed
            // here, and the shared selection is cleared so that the next AppearingAsync starts
            // fresh. Setting CanDelete to false also disables the delete command.
            OnCloseActionSubscription?.Dispose();
            ActionSelected = null;
            ActionUid = null;
            ActionId = null;
            ActionName = null;
            Responsible = null;
            Executor = null;
            ActionEstimatedDate = null;
            ActionExecutionDate = null;
            ActionDescription = null;
            State = null;
            CanDelete = false;
            BinaryList = new ObservableCollection<DO_Binary>();
            ActionTitleTemplate = null;
            ActionTitleZone = null;
            added_document = new Dictionary<string, DO_Binary>();
            removed_document = new List<DO_Binary>();
            Shared.Instance.VDOActionSelected = null;
            Shared.Instance.ReportItemUidSelected = null;
        }
    }
}
