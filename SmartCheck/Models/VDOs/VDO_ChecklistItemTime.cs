/*
 * Backs a time-of-day checklist question: the bound OnDateChanged command stores the picked value,
 * raises OnAnswered and saves it as text in the "HH:mm:ss.fff" format in the question's report
 * item row.
 */
using SQLite;
using SmartCheck.Common;
using SmartCheck.Features.Popups;
using SmartCheck.Models.VDOs;
using SmartCheck.Models.DOs;
using System;
using Xamarin.Forms;
using System.Reactive.Linq;
using Rg.Plugins.Popup.Pages;

namespace SmartCheck.Models.VDOs
{
    public class VDO_ChecklistItemTime : VDO_ChecklistItem
    {


        public DateTime? DateTimeAnswer { get; set; }
        public DateTime? SelectedDate { get; set; }
        /// <summary>
        /// Defaults to 24-hour hours and minutes; SaveData does not use it and always writes the
        /// longer "HH:mm:ss.fff" form.
        /// </summary>
        public string DateFormat { get; set; } = "HH:mm";
        public Command<DateTime?> OnDateChanged { get; set; }

        public VDO_ChecklistItemTime()
        {
            IsQuestionToAnswer = true;
            OnDateChanged = new Command<DateTime?>(OnDateChangedCommand);
        }

        /// <summary>
        /// An async void command handler: a null date clears the answer, which is reported and
        /// stored as an empty string.
        /// </summary>
        public async void OnDateChangedCommand(DateTime? date)
        {
            DateTimeAnswer = date;
            OnAnswered?.Invoke(TemplateItemUid, date?.ToString("HH:mm:ss.fff") ?? "");
            await SaveData();
        }

        /// <summary>
        /// Only the time part is stored, so 14:05:09.250 becomes "14:05:09.250"; with no value, ""
        /// is written and IsAnswered becomes false.
        /// </summary>
        public override async System.Threading.Tasks.Task SaveData()
        {
            IsAnswered = DateTimeAnswer.HasValue;

            if (ReportItemUid == null)
            {
                ReportItemUid = temporalReportItemUID ?? Guid.NewGuid().ToString();

                await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(new DO_ReportItem
                {
                    ReportItemUid = ReportItemUid,
                    ChangedAt = DateTime.UtcNow,
                    CreatedAt = DateTime.UtcNow,
                    Enabled = true,
                    ReportItemComment = "",
                    UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                    ReportUid = this.ReportUid,
                    TemplateItemUid = this.TemplateItemUid,
                    ScoreUid = "F95A91CD-EC74-EA11-80F9-0050562E716F",
                    AnswerValue = DateTimeAnswer.HasValue ? DateTimeAnswer.Value.ToString("HH:mm:ss.fff") : "",
                    IsConditional = IsConditional,
                    ConditionalParentUID = ConditionalParentUID,
                    ConditionalParentValue = ConditionalParentValue
                }).ConfigureAwait(false);
            }
            else
            {
                await GlobalKeys.ReportsDatabase.ExecuteAsync($"UPDATE DO_ReportItem SET " +
                $"{nameof(DO_ReportItem.ChangedAt)}='{DateTime.UtcNow:s}'," +
                $"{nameof(DO_ReportItem.AnswerValue)}=? " +
                $"WHERE ReportItemUid=?", DateTimeAnswer.HasValue ? DateTimeAnswer.Value.ToString("HH:mm:ss.fff") : "", ReportItemUid).ConfigureAwait(false);
            }
        }

    }
}
