/*
 * Backs a checklist item answered with a date, stored in the report item's AnswerValue as text in
 * the fixed pattern yyyy-MM-dd HH:mm:ss.fff, or as an empty string when there is no date.
 * OnDateChanged sets the answer, raises OnAnswered with the same text and saves. ClearAnswer does
 * the same with null and then runs the inherited clear, which also unlinks documents and empties
 * the comment. The first save inserts the row and keeps its uid for later updates.
 */
using Rg.Plugins.Popup.Services;
using SmartCheck.Common;
using SmartCheck.Features.Popups;
using SmartCheck.Models.DOs;
using System;
using System.Data.Common;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using Xamarin.Forms;

namespace SmartCheck.Models.VDOs
{
    public class VDO_ChecklistItemDateTime : VDO_ChecklistItem
    {
        public DateTime? DateTimeAnswer { get; set; }
        public DateTime? SelectedDate { get; set; }
        public Command<DateTime?> OnDateChanged { get; set; }

        /// <summary>
        /// Not read by the saving code here, which always writes the fixed pattern.
        /// </summary>
        public string DateFormat { get; set; } = "dd /MM /yyyy";

        public VDO_ChecklistItemDateTime()
        {
            IsQuestionToAnswer = true;
            OnDateChanged = new Command<DateTime?>(OnDateChangedCommand);
        }

        /// <summary>
        /// The empty answer is saved before the inherited clear is called. The base method is async
        /// void, so its document and comment removal cannot be awaited here.
        /// </summary>
        public override async void ClearAnswer()
        {
            DateTimeAnswer = null;
            OnAnswered?.Invoke(TemplateItemUid, "");
            await SaveData();
            base.ClearAnswer();
        }

        public async void OnDateChangedCommand(DateTime? date)
        {
            DateTimeAnswer = date;
            OnAnswered?.Invoke(TemplateItemUid, date?.ToString("yyyy-MM-dd HH:mm:ss.fff")??"");
            await SaveData();
        }

        /// <summary>
        /// The update writes ChangedAt inline as sortable UTC text and the answer as a parameter.
        /// The insert also sets a fixed score uid and the conditional fields, which the update
        /// leaves alone.
        /// </summary>
        public override async Task SaveData()
        {
            IsAnswered = DateTimeAnswer != null;

            if (ReportItemUid == null)
            {
                ReportItemUid = temporalReportItemUID ?? Guid.NewGuid().ToString();

                var db = new DO_ReportItem //Create DO_Report Answer - answered questions
                {
                    ReportItemUid = ReportItemUid,
                    ChangedAt = DateTime.UtcNow,
                    CreatedAt = DateTime.UtcNow,
                    Enabled = true,
                    ReportItemComment = "",
                    UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                    ReportUid = ReportUid,
                    TemplateItemUid = TemplateItemUid,
                    ScoreUid = "F95A91CD-EC74-EA11-80F9-0050562E716F",
                    AnswerValue = DateTimeAnswer?.ToString("yyyy-MM-dd HH:mm:ss.fff")??"",
                    IsConditional=IsConditional,
                    ConditionalParentUID=ConditionalParentUID,
                    ConditionalParentValue=ConditionalParentValue
                };
                await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(db).ConfigureAwait(false);
            }
            else
            {
                await GlobalKeys.ReportsDatabase.ExecuteAsync("UPDATE " + nameof(DO_ReportItem) +
                                                          String.Format(" SET {0}='{1}',{2}=? ", "ChangedAt", DateTime.UtcNow.ToString("s"), nameof(DO_ReportItem.AnswerValue)) +
                                                          "WHERE ReportItemUid=?", DateTimeAnswer?.ToString("yyyy-MM-dd HH:mm:ss.fff")??"", ReportItemUid)
                    .ConfigureAwait(false);
            }
        }
    }
}
