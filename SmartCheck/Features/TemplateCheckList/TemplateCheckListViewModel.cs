/*
 * Drives the page where one checklist report is filled in. On first appearance it subscribes to
 * the shared close-report stream and the sync-finished stream, then loads or creates the DO_Report
 * for the selected template. It then builds one flat list of header items, body items and a
 * closing end item, merging template rows with any answers already stored. Items report their
 * answers to ConditionalQuestionAnwser, which shows or hides the items conditioned on them.
 * Closing the page disposes the subscriptions and saves the completed count, and when online it
 * also sends the report and its linked action reports, unless ending or deleting has switched that
 * save off. Ending, deleting, going back and opening a nested report all check the shared
 * IsBusyFromReportActions flag, and each one ignores the request while that flag is set.
 */
using AsyncAwaitBestPractices.MVVM;
using SmartCheck.Base;
using SmartCheck.Common;
using static SmartCheck.Common.GlobalKeys;
using SmartCheck.Features.Popups;
using SmartCheck.Localization;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.DOs;
using SmartCheck.Models.VDOs;
using SmartCheck.Services;
using SmartCheck.Services.DeleteDataFromDB;
using SmartCheck.Services.Files;
using SmartCheck.Services.Syncronization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace SmartCheck.Features.TemplateCheckList
{
    /// <summary>
    /// Keeps the report being edited in the report field and rebuilds ListItemsChecklist from the
    /// database. The list is always replaced whole, so the view sees new items through the single
    /// change notification its setter raises.
    /// </summary>
    public class TemplateCheckListViewModel : BaseTemplateViewModel
    {
        /// <summary>
        /// Set by LoadCheckist, either read from the database or newly created. After that the
        /// status save, the first-value toggle, ending, deleting and nesting all read, change and
        /// save it, so none of them can run before loading has finished.
        /// </summary>
        DO_Report report;
        /// <summary>
        /// canSaveDataInDisappearing gates UpdateCompletedStatusReport: AppearingAsync sets it
        /// true, and a successful end or delete sets it false so the close-time save is skipped.
        /// isGoingToCloseTemplateReport is set by CloseChecklist just before it navigates, so that
        /// Disappearing knows to tear down and save.
        /// </summary>
        bool canSaveDataInDisappearing = false, isGoingToCloseTemplateReport = false;
        /// <summary>
        /// Subscription to the shared close-report stream. It is disposed in UpdateAndInitialize
        /// and only created again when AppearingAsync finds the list empty.
        /// </summary>
        IDisposable OnCloseTemplateSubscription;
        bool isLoadingData = false, isChecklistEnded, isNestingEnabled;
        string checklistName, reportRelatedElement;
        /// <summary>
        /// Backing field for ListItemsChecklist. It is null before the first load, and
        /// UpdateAndInitialize replaces it with an empty list, which makes the next AppearingAsync
        /// reload everything.
        /// </summary>
        List<VDO_ChecklistGeneralItem> listItemsChecklist;
        string selectedItemPicker, zoneSelectedName;
        bool isFirstValueActivated = false;
        /// <summary>
        /// First item of the selected template, fetched on appearing. AsignFirstValue reads this
        /// item's stored answer to fill report.FirstValue.
        /// </summary>
        private DAO_Template.ItemWithTemplateItemUid FirstItem { get; set; }
        /// <summary>
        /// Copied from the report's first-value flag on appearing. As an auto property it raises no
        /// change notification.
        /// </summary>
        public bool IsToggleActivated { get; set; }
        /// <summary>
        /// Whether nesting is enabled comes from the signed-in user's checklist functionalities.
        /// EndChecklist only offers to generate a QR code when it is.
        /// </summary>
        public TemplateCheckListViewModel()
        {
            IsNestingEnabled = GlobalKeys.UserAuth.UserAuthServicios.Services.Checklist.Functionalities.Contains(Functionalities.AllowNestingReports);
            DeleteChecklistCommand = new AsyncCommand(DeleteChecklist);
            BackNavigationCommand = new Command(BackNavigation);
            FirstValueCommand = new AsyncCommand(FirstValueActivate);
            OpenNestedReportCommand = new AsyncCommand(OpenNestedReport);
        }

        /// <summary>
        /// Loading only happens when the list is null or empty, so a page shown again with its
        /// items still in place keeps them. Once UpdateAndInitialize has emptied the list, the next
        /// appearance subscribes again and reloads from the database.
        /// </summary>
        public override async Task AppearingAsync()
        {
            if (ListItemsChecklist == null || ListItemsChecklist.Count == 0)
            {
                OnCloseTemplateSubscription = Shared.Instance.OnCloseReport_Observ.Subscribe(OnBackButtonPress);
                SyncEndSubcription = SyncManagerAppProcces.Instance.OnFinishedSyncObserv.Subscribe(OnEndSyncDownloadProcess);
                ZoneSelectedName = Shared.Instance.ZoneSelected?.ZoneName;
                // report is still null on the very first appearance because LoadCheckist assigns
                // it, so both flags start false here. LoadCheckist then copies
                // IsFirstValueActivated from the loaded report.
                IsToggleActivated = report != null ? report.IsFirstValueActivated : false;
                IsFirstValueActivated = report != null ? report.IsFirstValueActivated : false;
                // FirstItem is fetched before loading so that AsignFirstValue has it ready when
                // the toggle is used or the page closes.
                FirstItem = await DAO_Template.GetFirstTemplateItem(Shared.Instance.VDOTemplateSelected?.TemplateUid).ConfigureAwait(false);
                await LoadCheckist().ConfigureAwait(false);
            }

            // Both flags are reset on every appearance, whether or not the list was reloaded. This
            // clears any pending close marker and switches the close-time save back on.
            isGoingToCloseTemplateReport = false;
            canSaveDataInDisappearing = true;
            await base.AppearingAsync();
        }

        /// <summary>
        /// Each time a sync reports it has finished, the whole checklist is rebuilt, so the items
        /// reflect what is in the database after the sync. A false value is ignored.
        /// </summary>
        async void OnEndSyncDownloadProcess(bool isFinished)
        {
            if (isFinished)
            {
                await LoadCheckist();
            }
        }

        /// <summary>
        /// Método que carga el checklist
        /// </summary>
        async Task LoadCheckist()
        {
            try
            {
                IsLoadingData = true;

                // The stored report is looked up by the ReportUid on the selected template. If
                // none exists, CreateReport makes and saves one, so report is non-null from here
                // on unless CreateReport throws.
                report = await DAO_Report.GetReportByUid(Shared.Instance.VDOTemplateSelected.ReportUid, GlobalKeys.ReportsDatabase);
                // A report counts as ended as soon as it has an end date. This flag later locks
                // every item through CanAnsweredQuestion.
                IsChecklistEnded = report?.ReportEndDate != null ? true : false;

                if (report == null)
                {
                    report = await CreateReport();
                }
                ChecklistName = report.ReportName;
                ReportRelatedElement = report.ReportRelatedElement;
                if (report != null)
                {
                    IsFirstValueActivated = report.IsFirstValueActivated;
                }
                // Header items come first, then body items, and the end item is appended last;
                // that is the order of ListItemsChecklist.
                var checklistItems = new List<VDO_ChecklistGeneralItem>();
                var checklistTemplateHeaderItems = await DAO_Template.GetTemplateHeaderItems(Shared.Instance.VDOTemplateSelected.TemplateUid).ConfigureAwait(false);
                var checklistTemplateItems = await DAO_Template.GetTemplateItems(Shared.Instance.VDOTemplateSelected.TemplateUid).ConfigureAwait(false);

                // Both builders read report.ReportUid for their answer queries, so they must run
                // after report has been set above.
                checklistItems.AddRange(await CreateTemplateHeaderItems(checklistTemplateHeaderItems));
                checklistItems.AddRange(await CreateTemplateItems(checklistTemplateItems));

                // Visibility is evaluated once over the full list, after both builders have run,
                // because a conditional item's parent may be any header or body item.
                CheckConditionalVisibility(checklistItems);

                // The end item and the list assignment are posted to the main thread because the
                // awaits above used ConfigureAwait(false) and may have resumed elsewhere. The end
                // item wraps EndChecklist, so activating it runs the finish flow.
                Device.BeginInvokeOnMainThread(() =>
                {
                    checklistItems.Add(new VDO_ChecklistEnd(EndChecklist));
                    ListItemsChecklist = checklistItems;
                    IsLoadingData = false;
                });
            }
            catch (Exception ex)
            {
                // A failure while loading is only logged, and ListItemsChecklist keeps its
                // previous value.
                Console.WriteLine("Excepción controlada en TemplateCheckListViewModel/LoadCheckist : " + ex.Message);
            }
            finally
            {
                // This clears the loading flag on every exit, including after an exception. On
                // success the posted main-thread block clears it as well.
                IsLoadingData = false;
            }
        }

        /// <summary>
        /// Comprueba la visibilidad de los items condicionados en tiempo real
        /// </summary>
        /// <param name="reportItems"></param>
        private void CheckConditionalVisibility(List<VDO_ChecklistGeneralItem> reportItems)
        {
            foreach (var reportItem in reportItems)
            {
                // Only items flagged as conditional are touched here; the others keep the visible
                // state the builders gave them. The parent is found by TemplateUID, which both
                // builders set to the template item UID.
                if (reportItem.IsConditional)
                {
                    var parent = reportItems.FirstOrDefault(x => x.TemplateUID.Equals(reportItem.ConditionalParentUID));

                    if (parent != null)
                    {
                        // Both the item table and the header table are searched, because the
                        // parent may be a body item or a header item. The Result calls wait for
                        // each query to finish. An unanswered parent has a freshly generated
                        // temporalReportItemUID, so neither row is found and its child stays
                        // hidden.
                        var reportItemWrite = GlobalKeys.ReportsDatabase.Table<DO_ReportItem>().FirstOrDefaultAsync(x => x.ReportItemUid.Equals(parent.temporalReportItemUID)).Result;
                        var reportHeaderItem = GlobalKeys.ReportsDatabase.Table<DO_ReportHeaderItem>().FirstOrDefaultAsync(x => x.ReportHeaderItemUid.Equals(parent.temporalReportItemUID)).Result;

                        if (reportItemWrite != null)
                        {
                            // The child becomes visible when the parent's stored text answer or
                            // its selected option UID equals ConditionalParentValue, compared as
                            // exact strings. For example, option UID "A" against expected "A"
                            // shows the child, but answer "5" against expected "5.0" hides it.
                            reportItem.IsVisible = reportItemWrite.AnswerValue?.Equals(reportItem.ConditionalParentValue) == true || reportItemWrite.QuestionOptionUid?.Equals(reportItem.ConditionalParentValue) == true ? true : false; // Comprobación por respuesta Numérica o selector
                        }
                        else if (reportHeaderItem != null)
                        {
                            reportItem.IsVisible = reportHeaderItem.AnswerValue?.Equals(reportItem.ConditionalParentValue) == true || reportHeaderItem.QuestionOptionUid?.Equals(reportItem.ConditionalParentValue) == true ? true : false; // Comprobación por respuesta Numérica o selector
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one header view item for each template header row, in the given order. For each
        /// row it reads the answer stored for this report, picks the item class from the row's
        /// style UID, and then fills the fields common to all header items. An item is answered
        /// when its stored AnswerValue is non-empty, or its QuestionOptionUid for the option
        /// styles.
        /// </summary>
        private async Task<List<VDO_ChecklistGeneralItem>> CreateTemplateHeaderItems(List<DAO_Template.ItemWithTemplateItemUid> checklistTemplateHeaderItems)
        {
            var checklistItems = new List<VDO_ChecklistGeneralItem>();

            foreach (var headerItem in checklistTemplateHeaderItems)
            {
                // Rows are handled one at a time, so N header rows cost N sequential answer
                // queries, plus one info-icon query per row and an option query for each
                // option-style row.
                var reportHeaderData = await TryGetHeaderWriteData(headerItem).ConfigureAwait(false);
                VDO_ChecklistHeaderItem checklistHeaderItem;

                switch (headerItem.ItemStyleUid)
                {
                    case "55B066D3-1873-EA11-80F9-0050562E716F":

                        checklistHeaderItem = new VDO_ChecklistHeaderItemString()
                        {
                            Answer = reportHeaderData?.AnswerValue,
                            IsAnswered = (String.IsNullOrEmpty(reportHeaderData?.AnswerValue)) ? false : true,
                        };

                        break;
                    case "97E37978-1A73-EA11-80F9-0050562E716F":

                        DateTime? date = null;
                        // A missing or unparsable stored value leaves the date null, but
                        // IsAnswered still follows the raw string. So a stored "abc" yields an
                        // item that is answered yet has no date.
                        if (DateTime.TryParse(reportHeaderData?.AnswerValue, out DateTime dateTime))
                        {
                            date = dateTime;
                        }

                        checklistHeaderItem = new VDO_ChecklistHeaderDate()
                        {
                            DateTimeAnswer = date,
                            SelectedDate = date,
                            IsAnswered = (String.IsNullOrEmpty(reportHeaderData?.AnswerValue)) ? false : true,
                        };

                        break;
                    case "EBC03A26-1A73-EA11-80F9-0050562E716F":

                        // The unit label joins the operator symbol, the operand and the unit name.
                        // For example, operator LessThan, operand "10" and unit "kg" give "< 10
                        // kg".
                        string unitOperand = GetOperandSimbolNumeric(headerItem.OperatorUid);

                        checklistHeaderItem = new VDO_ChecklistHeaderItemNumeric()
                        {
                            Answer = reportHeaderData?.AnswerValue,
                            TypeKeyboard = Keyboard.Numeric,
                            OperatorUid = headerItem.OperatorUid,
                            OperandValue = headerItem.OperandValue,
                            TrueScoreUid = headerItem.TrueScoreUid,
                            FalseScoreUid = headerItem.FalseScoreUid,
                            UnitOperand = unitOperand + " " + headerItem.OperandValue + " " + headerItem.UnitName,
                            IsAnswered = (String.IsNullOrEmpty(reportHeaderData?.AnswerValue)) ? false : true,
                        };

                        break;
                    case "202BB985-1B7F-EA11-80F9-0050562E716F":

                        // Range label example: min 0, max 100 and unit "°C" give "[0,100] °C". The
                        // body-item builder writes the same label with a space after the comma.
                        checklistHeaderItem = new VDO_ChecklistHeaderItemNumericRange()
                        {
                            RangeMin = headerItem.RangeMin,
                            RangeMax = headerItem.RangeMax,
                            RangeTrueMin = headerItem.RangeTrueMin,
                            RangeTrueMax = headerItem.RangeTrueMax,
                            Range = "[" + headerItem.RangeMin + "," + headerItem.RangeMax + "] " + headerItem.UnitName,
                            TrueScoreUid = headerItem.TrueScoreUid,
                            FalseScoreUid = headerItem.FalseScoreUid,
                            Answer = reportHeaderData?.AnswerValue,
                            IsAnswered = (String.IsNullOrEmpty(reportHeaderData?.AnswerValue)) ? false : true,
                        };
                        break;
                    case "DF963858-1873-EA11-80F9-0050562E716F":

                        // Info items take no answer, so they are always marked answered and never
                        // count as unanswered mandatory items.
                        checklistHeaderItem = new VDO_ChecklistHeaderItemInfo()
                        {
                            IsAnswered = true
                        };
                        break;
                    case "D94A0EB5-1973-EA11-80F9-0050562E716F":

                        // The option count picks the control: exactly three or exactly two options
                        // give button layouts. Any other count, including a null result, gives a
                        // picker whose SelectedOption name is looked up from the stored option
                        // UID.
                        var options = await DAO_QuestionGroupOption.GetOptionsSelector(headerItem.QuestionGroupUid);

                        string optionsInfo = "";

                        if (options?.Count == 3)
                        {
                            checklistHeaderItem = new VDO_ChecklistHeaderItemOptionsThreeButtons()
                            {
                                QuestionGroupUid = headerItem.QuestionGroupUid,
                                AnswerOption = reportHeaderData?.QuestionOptionUid,
                                Option1 = options[0],
                                Option2 = options[1],
                                Option3 = options[2],
                                IsAnswered = (String.IsNullOrEmpty(reportHeaderData?.QuestionOptionUid)) ? false : true,
                            };
                        }
                        else if (options?.Count == 2)
                        {
                            checklistHeaderItem = new VDO_ChecklistHeaderItemOptionsTwoButtons()
                            {
                                QuestionGroupUid = headerItem.QuestionGroupUid,
                                AnswerOption = reportHeaderData?.QuestionOptionUid,
                                Option1 = options[0],
                                Option2 = options[1],
                                IsAnswered = (String.IsNullOrEmpty(reportHeaderData?.QuestionOptionUid)) ? false : true,
                            };
                        }
                        else
                        {
                            checklistHeaderItem = new VDO_ChecklistHeaderItemOptions()
                            {
                                QuestionGroupUid = headerItem.QuestionGroupUid,
                                AnswerOption = reportHeaderData?.QuestionOptionUid,
                                SelectedOption = await DAO_ReportItem.GetOptionName(reportHeaderData?.QuestionOptionUid),
                                ItemsOptions = options,
                                IsAnswered = (String.IsNullOrEmpty(reportHeaderData?.QuestionOptionUid)) ? false : true,
                            };
                        }

                        // The description is set to the options label here, and the common step
                        // further down prefixes it with the template description.
                        checklistHeaderItem.ItemDescription = AppResources.txt_Options + "\n" + optionsInfo;
                        checklistHeaderItem.InfoHeight = 250;
                        break;
                    default:
                        // A style UID that matches no case falls back to the base header item,
                        // which is answered when AnswerValue is non-empty.
                        checklistHeaderItem = new VDO_ChecklistHeaderItem() { IsAnswered = (String.IsNullOrEmpty(reportHeaderData?.AnswerValue)) ? false : true }; // No identificado
                        break;
                }

                // Items that implement IScoreValidator work out their score from the answer set in
                // the switch, before the common fields are filled.
                if (checklistHeaderItem is IScoreValidator scoreValidator)
                {
                    scoreValidator.CheckScore();
                }

                // The template description is put first, so any text the switch placed in
                // ItemDescription, such as the options label, ends up on the line after it.
                checklistHeaderItem.ItemDescription = headerItem.ItemDescription + "\n" + checklistHeaderItem.ItemDescription;
                checklistHeaderItem.ItemName = headerItem.ItemName;
                checklistHeaderItem.ItemUid = headerItem.ItemUid;
                checklistHeaderItem.TemplateHeaderItemUid = headerItem.TemplateItemUid;
                checklistHeaderItem.UnitName = headerItem.UnitName;
                // TemplateUID holds the template header item UID; CheckConditionalVisibility
                // matches conditional children to their parents by this value.
                checklistHeaderItem.TemplateUID = headerItem.TemplateItemUid;
                checklistHeaderItem.ReportHeaderItemUid = reportHeaderData?.ReportHeaderItemUid;
                // temporalReportItemUID takes the stored row's UID when an answer exists, and a
                // new GUID otherwise. Every item therefore has a key, and
                // CheckConditionalVisibility uses it to find the answer.
                checklistHeaderItem.temporalReportItemUID = reportHeaderData?.ReportHeaderItemUid ?? Guid.NewGuid().ToString();
                checklistHeaderItem.ReportUid = report.ReportUid;

                checklistHeaderItem.IsConditional = headerItem.IsConditional;
                checklistHeaderItem.ConditionalParentUID = headerItem.ConditionalParentUID;
                checklistHeaderItem.ConditionalParentValue = headerItem.ConditionalParentValue;
                // Conditional items start hidden and are only shown later by
                // CheckConditionalVisibility or an answer callback; all other items start visible.
                checklistHeaderItem.IsVisible = !checklistHeaderItem.IsConditional;

                // GetInfoIconSource picks the coloured icon when the item has at least one binary
                // in the read database, and the grey icon otherwise.
                checklistHeaderItem.IconInfoSource = ImageResourceExtension.GetStreamForResource(await GetInfoIconSource(checklistHeaderItem.ItemUid).ConfigureAwait(false));
                // The document fields are copied, and HasDocument set, only when the template row
                // names a document.
                if (headerItem.DocumentName != null)
                {
                    checklistHeaderItem.ItemDocumentPath = headerItem.HighlightedDocumentUid;
                    checklistHeaderItem.ItemDocumentPath = headerItem.DocumentPath;
                    checklistHeaderItem.ItemDocumentName = headerItem.DocumentName;
                    checklistHeaderItem.ItemDocumentExt = headerItem.DocumentExt;
                    checklistHeaderItem.ItemDocumentUrl = headerItem.DocumentUrl;
                    checklistHeaderItem.HasDocument = true;
                }

                // Mandatory items get a leading "* " marker. MandatoryQestionMustAnswered uses
                // IsMandatoryData to block ending while any of them is unanswered.
                if (headerItem.MandatoryData)
                {
                    checklistHeaderItem.CharacterMandatoryData = "* ";
                }

                checklistHeaderItem.IsMandatoryData = headerItem.MandatoryData;
                // Items become read-only once the report has an end date.
                checklistHeaderItem.CanAnsweredQuestion = !IsChecklistEnded;

                // Each item passes its answers to ConditionalQuestionAnwser, which updates the
                // items conditioned on it.
                checklistHeaderItem.OnAnswered = ConditionalQuestionAnwser;

                checklistItems.Add(checklistHeaderItem);
                reportHeaderData = null;
            }

            return checklistItems;
        }

        /// <summary>
        /// Returns this report's stored answer row for the given template header item, or null when
        /// none matches. It reads report, so it needs the report to be loaded.
        /// </summary>
        private Task<DO_ReportHeaderItem> TryGetHeaderWriteData(DAO_Template.ItemWithTemplateItemUid item)
        {
            string query = "SELECT * FROM DO_ReportHeaderItem WHERE ReportUid = ? AND TemplateHeaderItemUid = ? ";

            return GlobalKeys.ReportsDatabase.FindWithQueryAsync<DO_ReportHeaderItem>(query, report.ReportUid, item.TemplateItemUid);
        }

        /// <summary>
        /// Builds the body items in the same way as the header items. It also handles time, photo
        /// and signature styles, sorts options by their configured order, and marks the add icon
        /// when an answered item has attachments, a comment or an action.
        /// </summary>
        private async Task<List<VDO_ChecklistGeneralItem>> CreateTemplateItems(List<DAO_Template.ItemWithTemplateItemUid> checklistTemplateItems)
        {
            var checklistItems = new List<VDO_ChecklistGeneralItem>();

            foreach (var listItem in checklistTemplateItems)
            {
                var reportItemData = await TryGetItemWriteData(listItem).ConfigureAwait(false);
                VDO_ChecklistItem item;

                switch (listItem.ItemStyleUid)
                {
                    case "55B066D3-1873-EA11-80F9-0050562E716F":

                        item = new VDO_ChecklistItemString()
                        {
                            Answer = reportItemData?.AnswerValue,
                            IsAnswered = (String.IsNullOrEmpty(reportItemData?.AnswerValue)) ? false : true,
                        };

                        break;
                    case "EBC03A26-1A73-EA11-80F9-0050562E716F":

                        string unitOperand = GetOperandSimbolNumeric(listItem.OperatorUid);

                        item = new VDO_ChecklistItemNumeric()
                        {
                            Answer = reportItemData?.AnswerValue,
                            IsAnswered = (String.IsNullOrEmpty(reportItemData?.AnswerValue)) ? false : true,
                            OperatorUid = listItem.OperatorUid,
                            OperandValue = listItem.OperandValue,
                            TrueScoreUid = listItem.TrueScoreUid,
                            FalseScoreUid = listItem.FalseScoreUid,
                            UnitOperand = unitOperand + " " + listItem.OperandValue + " " + listItem.UnitName,
                            TypeKeyboard = Keyboard.Numeric
                        };

                        break;
                    case "202BB985-1B7F-EA11-80F9-0050562E716F":

                        item = new VDO_ChecklistItemNumericRange()
                        {
                            RangeMin = listItem.RangeMin,
                            RangeMax = listItem.RangeMax,
                            RangeTrueMin = listItem.RangeTrueMin,
                            RangeTrueMax = listItem.RangeTrueMax,
                            TrueScoreUid = listItem.TrueScoreUid,
                            FalseScoreUid = listItem.FalseScoreUid,
                            Answer = reportItemData?.AnswerValue,
                            Range = "[" + listItem.RangeMin + ", " + listItem.RangeMax + "] " + listItem.UnitName,
                            IsAnswered = (String.IsNullOrEmpty(reportItemData?.AnswerValue)) ? false : true,
                        };

                        break;
                    case "97E37978-1A73-EA11-80F9-0050562E716F":

                        DateTime? date = null;
                        // As with the header dates, an unparsable stored value gives a null date
                        // but still marks the item answered when the string is non-empty.
                        if (DateTime.TryParse(reportItemData?.AnswerValue, out DateTime dateTime))
                        {
                            date = dateTime;
                        }

                        item = new VDO_ChecklistItemDateTime()
                        {
                            DateTimeAnswer = date,
                            SelectedDate = date,
                            IsAnswered = (String.IsNullOrEmpty(reportItemData?.AnswerValue)) ? false : true,
                        };
                        break;
                    // Time-style items parse their stored value exactly as dates do and keep the
                    // result in the same two fields.
                    case "9DE1CD66-2BBF-EE11-8102-0050562E716F":

                        DateTime? date1 = null;
                        if (DateTime.TryParse(reportItemData?.AnswerValue, out DateTime dateTime1))
                        {
                            date1 = dateTime1;
                        }

                        item = new VDO_ChecklistItemTime()
                        {
                            DateTimeAnswer = date1,
                            SelectedDate = date1,
                            IsAnswered = (String.IsNullOrEmpty(reportItemData?.AnswerValue)) ? false : true,
                        };
                        break;
                    case "DF963858-1873-EA11-80F9-0050562E716F":

                        item = new VDO_ChecklistItemInfo()
                        {
                            IsAnswered = true
                        };
                        break;
                    case "D94A0EB5-1973-EA11-80F9-0050562E716F":

                        var options = await DAO_QuestionGroupOption.GetOptionsSelector(listItem.QuestionGroupUid);
                        // Options are sorted by QuestionGroupOptionOrder, so Option1 to Option3
                        // and the picker follow the configured order. Each option name is also
                        // appended with a newline; for example, "Yes" and "No" give "Yes\nNo\n" in
                        // the description.
                        options = options.OrderBy(x => x.QuestionGroupOptionOrder).ToList();

                        string optionsInfo = "";
                        foreach (var option in options)
                            optionsInfo += option.QuestionOptionName + "\n";

                        if (options?.Count == 3)
                        {
                            item = new VDO_ChecklistItemOptionsThreeButtons()
                            {
                                QuestionGroupUid = listItem.QuestionGroupUid,
                                AnswerOption = reportItemData?.QuestionOptionUid,
                                Option1 = options[0],
                                Option2 = options[1],
                                Option3 = options[2],
                                IsAnswered = (String.IsNullOrEmpty(reportItemData?.QuestionOptionUid)) ? false : true,

                            };
                        }
                        else if (options?.Count == 2)
                        {
                            item = new VDO_ChecklistItemOptionsTwoButtons()
                            {
                                QuestionGroupUid = listItem.QuestionGroupUid,
                                AnswerOption = reportItemData?.QuestionOptionUid,
                                Option1 = options[0],
                                Option2 = options[1],
                                IsAnswered = (String.IsNullOrEmpty(reportItemData?.QuestionOptionUid)) ? false : true,
                            };
                        }
                        else
                        {
                            item = new VDO_ChecklistItemOptions()
                            {
                                QuestionGroupUid = listItem.QuestionGroupUid,
                                AnswerOption = reportItemData?.QuestionOptionUid,
                                SelectedOption = await DAO_ReportItem.GetOptionName(reportItemData?.QuestionOptionUid),
                                ItemsOptions = options,
                                IsAnswered = (String.IsNullOrEmpty(reportItemData?.QuestionOptionUid)) ? false : true,
                            };
                        }

                        item.ItemDescription = AppResources.txt_Options + "\n" + optionsInfo;
                        item.InfoHeight = 250;
                        break;
                    case "2EC31A9F-1A73-EA11-80F9-0050562E716F":

                        // Photo and signature items load the image stored under the answer row's
                        // binary UID; with no answer row that UID is null. The boolean passed to
                        // VDO_ChecklistItemPhoto is the only difference between the two photo
                        // styles.
                        DO_Binary binaryImageChecklist = await DAO_Binary.GetBinaryByUIDReportDB(reportItemData?.ReportItemBinaryImageUid);
                        item = new VDO_ChecklistItemPhoto(binaryImageChecklist, false);

                        break;
                    case "A9159704-C009-4C4F-A85D-1B6E4126711D":
                        DO_Binary binaryImageChecklist1 = await DAO_Binary.GetBinaryByUIDReportDB(reportItemData?.ReportItemBinaryImageUid);
                        item = new VDO_ChecklistItemPhoto(binaryImageChecklist1, true);
                        break;
                    case "0CC6DFF4-0FA5-EC11-8100-0050562E716F":
                        DO_Binary binaryImageChecklist2 = await DAO_Binary.GetBinaryByUIDReportDB(reportItemData?.ReportItemBinaryImageUid);
                        item = new VDO_ChecklistItemSignature(binaryImageChecklist2);
                        break;
                    default:
                        item = new VDO_ChecklistItem() { IsAnswered = (String.IsNullOrEmpty(reportItemData?.AnswerValue)) ? false : true }; // No identificado
                        break;
                }

                if (item is IScoreValidator scoreValidator)
                {
                    scoreValidator.CheckScore();
                }

                // The template description goes first, with the style-specific text such as the
                // options list on the following line.
                item.ItemDescription = listItem.ItemDescription + "\n" + item.ItemDescription;
                item.ItemName = listItem.ItemName;
                item.ItemUid = listItem.ItemUid;
                item.TemplateItemUid = listItem.TemplateItemUid;
                item.TemplateUID = listItem.TemplateItemUid;
                item.UnitName = listItem.UnitName;

                item.IsConditional = listItem.IsConditional;
                item.ConditionalParentUID = listItem.ConditionalParentUID;
                item.ConditionalParentValue = listItem.ConditionalParentValue;
                // As with header items, conditional body items start hidden until
                // CheckConditionalVisibility or an answer callback shows them.
                item.IsVisible = !item.IsConditional;


                item.IconInfoSource = ImageResourceExtension.GetStreamForResource(await GetInfoIconSource(item.ItemUid).ConfigureAwait(false));
                if (listItem.DocumentName != null)
                {
                    item.ItemDocumentUid = listItem.HighlightedDocumentUid;
                    item.ItemDocumentPath = listItem.DocumentPath;
                    item.ItemDocumentName = listItem.DocumentName;
                    item.ItemDocumentExt = listItem.DocumentExt;
                    item.ItemDocumentUrl = listItem.DocumentUrl;
                    item.HasDocument = true;
                }
                // ReportItemUid stays null until the item has a stored answer row, and the
                // attachment lookups below only run once it does.
                item.ReportItemUid = reportItemData?.ReportItemUid;
                item.temporalReportItemUID = reportItemData?.ReportItemUid ?? Guid.NewGuid().ToString();
                item.ReportUid = report.ReportUid;

                if (item.ReportItemUid != null)
                {
                    List<DO_Binary> binaries = await DAO_Binary.GetBinaryByReportItem(item.ReportItemUid, GlobalKeys.ReportsDatabase);
                    ObservableCollection<DO_Binary> documentsWriteDB = new ObservableCollection<DO_Binary>(binaries);

                    DO_ReportItem reportItemComment = await DAO_ReportItem.GetReportItemComment(item.ReportItemUid);

                    VDO_Action action = await DAO_Action.GetActionByReportItemUid(item.ReportItemUid);

                    // The add icon switches to the dark variant when the answer row has any
                    // binaries, a comment that is not the empty string, or a linked action;
                    // otherwise the item keeps its default icon.
                    if (documentsWriteDB.Count > 0 || ((reportItemComment != null && reportItemComment.ReportItemComment != "") || action != null))
                    {
                        item.AgregateIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.agregarDark.png");
                    }
                }

                if (listItem.MandatoryData)
                {
                    item.CharacterMandatoryData = "* ";
                }

                item.OnAnswered = ConditionalQuestionAnwser;
                item.IsMandatoryData = listItem.MandatoryData;
                // Once the report has an end date, every body item is created unanswerable.
                item.CanAnsweredQuestion = !IsChecklistEnded;

                checklistItems.Add(item);
            }

            return checklistItems;
        }

        /// <summary>
        /// Maps an operator UID to its symbol: LessThan gives "&lt;", MoreThan gives "&gt;" and
        /// Distinct gives "!=". Any other UID gives "". A null UID returns null, which string
        /// concatenation treats as empty, so the label then starts with a space, as in " 10 kg".
        /// </summary>
        private string GetOperandSimbolNumeric(string operatorUid)
        {
            string operand = "";

            if (operatorUid == null)
            {
                return operatorUid;
            }

            if (operatorUid == GlobalKeys.LessThan)
            {
                operand = "<";
            }
            if (operatorUid == GlobalKeys.MoreThan)
            {
                operand = ">";
            }
            if (operatorUid == GlobalKeys.Distinct)
            {
                operand = "!=";
            }

            return operand;
        }

        /// <summary>
        /// The same lookup as TryGetHeaderWriteData, but against the report item table. It returns
        /// null when the item has no stored answer.
        /// </summary>
        private Task<DO_ReportItem> TryGetItemWriteData(DAO_Template.ItemWithTemplateItemUid item)
        {
            string query = "SELECT * FROM DO_ReportItem WHERE ReportUid = ? AND TemplateItemUid = ? ";

            return GlobalKeys.ReportsDatabase.FindWithQueryAsync<DO_ReportItem>(query, report.ReportUid, item.TemplateItemUid);
        }

        /// <summary>
        /// The caller turns the returned resource name into a stream for the item's info icon.
        /// </summary>
        private async Task<string> GetInfoIconSource(string itemUid)
        {
            if ((await DAO_Binary.GetBinaryReadDB(itemUid)).Count > 0)
            {
                return "SmartCheck.Resources.Images.iconoinfo.png";
            }

            return "SmartCheck.Resources.Images.iconinfoGray.png";
        }

        /// <summary>
        /// Only a disappearance that follows CloseChecklist's navigation tears down and saves. Any
        /// other disappearance keeps the subscriptions and the list.
        /// </summary>
        public override void Disappearing()
        {
            if (isGoingToCloseTemplateReport)
            {
                UpdateAndInitialize();
            }

            base.Disappearing();
        }

        /// <summary>
        /// This runs as async void, so UpdateAndInitialize empties the list right after calling it.
        /// The counts are still taken from the old list, because they are computed before the first
        /// await.
        /// </summary>
        async void UpdateCompletedStatusReport()
        {
            if (canSaveDataInDisappearing)
            {
                int countAnswered = 0, countToAnswered = 0;

                if (ListItemsChecklist != null && report != null)
                {
                    // When the first-value toggle is on, FirstValue is refreshed from the current
                    // answer before saving.
                    if (report.IsFirstValueActivated)
                    {
                        report = AsignFirstValue(report);
                    }

                    // Only items that are questions to answer are counted, and the result is
                    // stored as "answered/total". For example, 7 answered out of 10 gives "7/10".
                    countToAnswered = ListItemsChecklist.Where(question => question.IsQuestionToAnswer).Count();
                    countAnswered = ListItemsChecklist.Where(question => question.IsAnswered && question.IsQuestionToAnswer).Count();

                    report.CompletedStatus = string.Format("{0}/{1}", countAnswered, countToAnswered);
                    report.ReportRelatedElement = ReportRelatedElement;
                    report.Enabled = true;

                    //Online, in order to register it online
                    if (Online)
                    {
                        // When online, the report is first saved locally. The report itself is
                        // sent only when its StatusUid equals the fixed UID below, while the
                        // action reports linked from its items are sent either way.
                        await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(report);

                        if (report.StatusUid == "93BAEF72-93D9-EB11-80FB-0050562E716F")
                        {
                            await SendReportManager.Instance.SendReport(report).ConfigureAwait(false);
                        }

                        var reportItems = await DAO_ReportItem.GetReportItems(report.ReportUid, GlobalKeys.ReportsDatabase);
                        var actionReportItems = reportItems.Where(x => x.ActionUid != null);

                        foreach (var actionReportItem in actionReportItems)
                        {
                            DO_Report action = await DAO_Action.GetReportActionByUid(actionReportItem.ActionUid);

                            if (action != null)
                                await SendReportManager.Instance.SendReport(action).ConfigureAwait(false);
                        }
                    }
                    //Offline
                    else
                    {
                        // When offline, the report is marked pending and only saved locally.
                        report.Pending = true;
                        await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(report);
                    }
                }
            }
        }

        /// <summary>
        /// Creates and saves an in-progress report from the selected template and zone, reusing the
        /// template's ReportUid so that the next lookup finds it. It needs a status named "In
        /// Progress" and a selected zone, since it reads both directly.
        /// </summary>
        private async Task<DO_Report> CreateReport()
        {
            var status = await DAO_Status.GetStatusByName("In Progress");

            var report = new DO_Report()
            {
                ReportUid = Shared.Instance.VDOTemplateSelected.ReportUid,
                ChangedAt = DateTime.Now,
                Enabled = true,
                ReportName = Shared.Instance.VDOTemplateSelected.TemplateName,
                ReportDescription = Shared.Instance.VDOTemplateSelected.TemplateDescription,
                ReportStartDate = DateTime.UtcNow,
                StatusUid = status.StatusUid,
                UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                TemplateUid = Shared.Instance.VDOTemplateSelected.TemplateUid,
                ReportExpectedDate = Shared.Instance.VDOTemplateSelected.ExpectedDate,
                ZoneUid = Shared.Instance.ZoneSelected.ZoneUid
            };

            await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(report).ConfigureAwait(false);
            return report;
        }

        /// <summary>
        /// The finish flow does nothing while another report action holds the shared busy flag. It
        /// stops with a warning if a mandatory item is still unanswered, asks for confirmation, and
        /// offers a QR code when nesting is enabled. Only then does it mark the report finished and
        /// leave the page.
        /// </summary>
        public async Task EndChecklist()
        {
            if (!Shared.Instance.IsBusyFromReportActions)
            {
                try
                {
                    Shared.Instance.IsBusyFromReportActions = true;

                    if (MandatoryQestionMustAnswered() > 0)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_ObligatoryQuestionNotAnswered, AppResources.txt_Accept);
                        return;
                    }
                    if (await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_SendChecklist, AppResources.txt_Accept, AppResources.txt_Cancel))
                    {
                        if (IsNestingEnabled)
                        {
                            if (await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_CreateQR, AppResources.txt_Accept, AppResources.txt_Cancel))
                            {
                                // The QR file is named after the report UID and encodes it. An
                                // empty or whitespace path is taken to mean generation failed.
                                string qrPath = await FileManager.Instance.GenerateQR(report.ReportUid + ".png", report.ReportUid);

                                string message = string.IsNullOrWhiteSpace(qrPath) ? AppResources.txt_QRGenerationError : AppResources.txt_QRGenerationOk + qrPath;

                                await Application.Current.MainPage.DisplayAlert(AppResources.txt_Information, message, AppResources.txt_Accept);
                            }
                        }

                        // The finished status UID, end date and related element are set on the
                        // in-memory report. UpdateDataFromFinishReport receives only the UID, and
                        // it must affect exactly one row for the flow to go on.
                        report.StatusUid = "209104F5-FB85-EA11-80F9-0050562E716F";
                        report.Enabled = true;
                        report.ReportEndDate = DateTime.UtcNow;
                        report.ReportRelatedElement = ReportRelatedElement;

                        int rowsAffected = await DAO_Report.UpdateDataFromFinishReport(report.ReportUid);

                        if (rowsAffected == 1)
                        {
                            // The close-time save is switched off before the close is queued, so
                            // the Disappearing that follows only disposes the subscriptions and
                            // clears the list.
                            canSaveDataInDisappearing = false;
                            CloseChecklist("//ContentApp/ListChecklistEnCurso/EnCurso");


                            // Offline, the report is marked pending and saved; online, it is sent
                            // straight away.
                            if (!Online)
                            {
                                report.Pending = !Online;
                                await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(report).ConfigureAwait(false);
                            }
                            else
                            {
                                await SendReportManager.Instance.SendReport(report).ConfigureAwait(false);
                            }

                            // Every answer row with an ActionUid points to an action report, which
                            // follows the same pending-or-send rule; action reports that cannot be
                            // found are skipped.
                            var reportItems = await DAO_ReportItem.GetReportItems(report.ReportUid, GlobalKeys.ReportsDatabase);
                            var actionReportItems = reportItems.Where(x => x.ActionUid != null);

                            foreach (var actionReportItem in actionReportItems)
                            {
                                DO_Report action = await DAO_Action.GetReportActionByUid(actionReportItem.ActionUid);

                                if (action == null)
                                    continue;

                                if (!Online)
                                {
                                    action.Pending = !Online;
                                    await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(action).ConfigureAwait(false);
                                }
                                else
                                {
                                    await SendReportManager.Instance.SendReport(action).ConfigureAwait(false);
                                }
                            }
                        }
                        else
                        {
                            // Any row count other than one is logged and leaves the page open with
                            // a not-saved warning.
                            if (rowsAffected > 1)
                            {
                                Console.WriteLine("REVISAR: debería estar guardandose solo un report");
                            }
                            else if (rowsAffected == 0)
                            {
                                Console.WriteLine("Error: la query devuelve que ningun dato ha sido guardado");
                            }

                            await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_ChecklistNotSaved, AppResources.txt_Accept);
                        }
                    }
                }
                catch (Exception ex)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_ChecklistEndingError, AppResources.txt_Accept);
                    Console.WriteLine("Error controlado en TemplateChecklistViewmodel/EndChecklist: " + ex.Message);
                }
                finally
                {
                    // The busy flag is cleared on every exit, including the early return for
                    // unanswered mandatory items and after an error.
                    Shared.Instance.IsBusyFromReportActions = false;
                }
            }
        }

        /// <summary>
        /// Counts the unanswered mandatory items that block ending. An item counts if it has no
        /// conditional parent UID or is currently visible, so hidden conditional items never block.
        /// For example, a mandatory child hidden because its parent's answer differs from
        /// ConditionalParentValue is not counted.
        /// </summary>
        private int MandatoryQestionMustAnswered()
        {
            return ListItemsChecklist.Where(itemChecklist => itemChecklist.IsAnswered == false && itemChecklist.IsMandatoryData == true &&
                                        (itemChecklist.ConditionalParentUID == null || itemChecklist.IsVisible))
                                                            .Count();
        }


        /// <summary>
        /// Handles the shared close-report stream; the value it receives is ignored.
        /// </summary>
        private void OnBackButtonPress(bool obj)
        {
            UpdateAndInitialize();
        }

        /// <summary>
        /// Disposes both subscriptions, starts the status save and empties the list. The empty list
        /// is what makes the next AppearingAsync subscribe again and reload.
        /// </summary>
        private void UpdateAndInitialize()
        {
            OnCloseTemplateSubscription?.Dispose();
            SyncEndSubcription?.Dispose();
            isGoingToCloseTemplateReport = false;
            UpdateCompletedStatusReport();
            ListItemsChecklist = new List<VDO_ChecklistGeneralItem>();
        }

        /// <summary>
        /// The close marker is set on the main thread just before navigating, so the Disappearing
        /// that follows runs UpdateAndInitialize.
        /// </summary>
        private void CloseChecklist(string pathToNavigate)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                isGoingToCloseTemplateReport = true;
                await Shell.Current.GoToAsync(pathToNavigate);
            });
        }

        /// <summary>
        /// Items call this with a UID and an answer value. Every conditional item whose
        /// ConditionalParentUID equals that UID is shown when its ConditionalParentValue equals the
        /// answer, and hidden otherwise.
        /// </summary>
        void ConditionalQuestionAnwser(string UID, string AnswerValue)
        {
            foreach (var item in ListItemsChecklist)
            {
                if (item.ConditionalParentUID?.Equals(UID) == true && item.IsConditional)
                {
                    var visible = item.ConditionalParentValue?.Equals(AnswerValue) == true;
                    item.ChangeVisibleState(visible);

                    if (!visible)
                    {
                        // if it becomes invisible delete old database records
                        GlobalKeys.ReportsDatabase.DeleteAsync(item);
                        // After the delete call is started, the hidden item's answer is also
                        // cleared in memory, so it no longer counts as answered.
                        item.ClearAnswer();
                    }
                }
            }
        }

        #region PROPIEDADES
        /// <summary>
        /// These properties raise change notification through SetProperty, which bindings use to
        /// refresh.
        /// </summary>
        public bool IsLoadingData { set => SetProperty(ref isLoadingData, value); get { return isLoadingData; } }
        public bool IsChecklistEnded { set => SetProperty(ref isChecklistEnded, value); get { return isChecklistEnded; } }
        public bool IsNestingEnabled { set => SetProperty(ref isNestingEnabled, value); get { return isNestingEnabled; } }
        public string ChecklistName { set => SetProperty(ref checklistName, value); get { return checklistName; } }
        public string ReportRelatedElement { set => SetProperty(ref reportRelatedElement, value); get { return reportRelatedElement; } }

        /// <summary>
        /// A new list must be assigned for the view to update, because only the setter raises a
        /// notification.
        /// </summary>
        public List<VDO_ChecklistGeneralItem> ListItemsChecklist
        {
            set { listItemsChecklist = value; OnPropertyChanged(); }
            get { return listItemsChecklist; }
        }
        public string SelectedItemPicker
        {
            set { selectedItemPicker = value; OnPropertyChanged(); }
            get { return selectedItemPicker; }
        }

        public string ZoneSelectedName { set { zoneSelectedName = value; OnPropertyChanged(); } get { return zoneSelectedName; } }
        /// <summary>
        /// Bound to the first-value toggle; FirstValueActivate reads it to decide whether to set or
        /// clear report.FirstValue.
        /// </summary>
        public bool IsFirstValueActivated { set { isFirstValueActivated = value; OnPropertyChanged(); } get { return isFirstValueActivated; } }
        public IAsyncCommand FirstValueCommand { set; get; }

        /// <summary>
        /// When the toggle is on, the flag is set and FirstValue is taken from the first item's
        /// current answer. When it is off, both are cleared. Either way the report is saved at
        /// once.
        /// </summary>
        async Task FirstValueActivate()
        {
            if (!IsFirstValueActivated)
            {
                report.IsFirstValueActivated = false;
                report.FirstValue = null;
            }
            else
            {
                report.IsFirstValueActivated = true;
                report = AsignFirstValue(report);
            }

            await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(report);
            Console.WriteLine("Primer valor añadido al reporte: " + report.FirstValue);
        }

        /// <summary>
        /// Reads this report's answer row for the first template item. If an option was selected,
        /// its option name becomes FirstValue; otherwise the raw AnswerValue is used, or null when
        /// there is no answer. It needs FirstItem, which is loaded on appearing.
        /// </summary>
        DO_Report AsignFirstValue(DO_Report reportSelected)
        {
            var reportItem = DAO_ReportItem.GetReportItemByTemplateItemUid(FirstItem.TemplateItemUid, reportSelected.ReportUid);
            if (reportItem?.QuestionOptionUid != null)
                reportSelected.FirstValue = DAO_QuestionGroupOption.GetNameOption(reportItem?.QuestionOptionUid);
            else
                reportSelected.FirstValue = reportItem?.AnswerValue;

            return reportSelected;
        }

        public IAsyncCommand DeleteChecklistCommand { set; get; }

        /// <summary>
        /// After confirmation, re-reads the report by UID. The in-progress recursive delete is used
        /// when a stored row exists, and the plain recursive delete otherwise. Only a confirmed
        /// delete switches off the close-time save and leaves the page; otherwise the user sees a
        /// not-found warning.
        /// </summary>
        async Task DeleteChecklist()
        {
            if (!Shared.Instance.IsBusyFromReportActions)
            {
                try
                {
                    Shared.Instance.IsBusyFromReportActions = true;

                    if (await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_ConfirmDeleteChecklist, AppResources.txt_Accept, AppResources.txt_Cancel))
                    {
                        bool deleteConfirmed;
                        DO_Report reportInProgress = await DAO_Report.GetReportByUid(report.ReportUid, GlobalKeys.ReportsDatabase);

                        if (!string.IsNullOrWhiteSpace(reportInProgress?.ReportUid)) // in progress here: also on the server
                        {
                            deleteConfirmed = await DeleteReportDataService.DeleteReportDataInProgressRecursiveByUID(report.ReportUid);
                        }
                        else
                        {
                            deleteConfirmed = await DeleteReportDataService.DeleteReportDataRecursiveByUID(report.ReportUid);
                        }

                        if (deleteConfirmed)
                        {
                            canSaveDataInDisappearing = false;
                            CloseChecklist("//ContentApp/ListChecklistEnCurso/EnCurso");
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_DeleteChecklistNotFound, AppResources.txt_Accept);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Excepción controlada en CheckLitsEnCursoViewModel/DeleteChecklist: " + ex.Message);
                    await Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, AppResources.txt_ErroDeletingChecklist, AppResources.txt_Accept);
                }
                finally
                {
                    Shared.Instance.IsBusyFromReportActions = false;
                }
            }
        }

        public ICommand BackNavigationCommand { set; get; }

        /// <summary>
        /// Navigates back to the in-progress list. CloseChecklist only queues the navigation, so
        /// the busy flag is held just for the length of this call.
        /// </summary>
        void BackNavigation()
        {
            if (!Shared.Instance.IsBusyFromReportActions)
            {
                Shared.Instance.IsBusyFromReportActions = true;
                CloseChecklist("//ContentApp/ListChecklistEnCurso/EnCurso");
                Shared.Instance.IsBusyFromReportActions = false;
            }
        }
        #endregion
        public IAsyncCommand OpenNestedReportCommand { set; get; }
        /// <summary>
        /// Opens the nested-report popup for the current report, stores its result on both the view
        /// model and the report, and saves the report, all while holding the shared busy flag.
        /// </summary>
        protected async Task OpenNestedReport()
        {
            if (!Shared.Instance.IsBusyFromReportActions)
            {
                Shared.Instance.IsBusyFromReportActions = true;
                ReportRelatedElement = await NestedReportPopUp.AddNestedReport(report);
                report.ReportRelatedElement = ReportRelatedElement;
                await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(report);
                Shared.Instance.IsBusyFromReportActions = false;
            }
        }
    }
}
