/*
 * Backs a header question answered with free text typed into a popup. WriteAnswerTextCommand opens
 * the popup, keeps the returned text, saves it and then raises OnAnswered. ClearAnswer empties the
 * text, notifies and saves. The first save inserts a report header item row with a fixed score uid
 * and keeps its uid; later saves update only that row's change time and answer value.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using SmartCheck.Common;
using SmartCheck.Features.Popups;
using SmartCheck.Models.DOs;
using Xamarin.Forms;

namespace SmartCheck.Models.VDOs
{
	public class VDO_ChecklistHeaderItemString : VDO_ChecklistHeaderItem
    {
        private string answer;
        public string Answer
        {
            get => answer;
            set
            {
                answer = value;
                OnPropertyChanged("Answer");
            }
        }

        public IAsyncCommand WriteAnswerTextCommand { get; set; }

        public VDO_ChecklistHeaderItemString()
        {
            IsQuestionToAnswer = true;
            WriteAnswerTextCommand = new AsyncCommand(WriteAnswerText);
        }

        public override async void ClearAnswer()
        {
            Answer = string.Empty;
            OnAnswered?.Invoke(TemplateHeaderItemUid, string.Empty);
            await SaveData();
        }
        
        /// <summary>
        /// isBusy stops a second tap from opening another popup while one is showing. A null result
        /// leaves Answer unchanged, but the save and OnAnswered still run with the existing text.
        /// Here the save comes before the notification, the reverse of the order in ClearAnswer.
        /// </summary>
        private async Task WriteAnswerText()
        {
            if (!isBusy)
            {
                isBusy = true;
                var ans = await QuestionTextPopup.GetAnswerTextQuestion(ItemName, Answer, enabled: true);
                if (ans != null)
                {
                    Answer = ans;
                }

                await SaveData();
                OnAnswered?.Invoke(TemplateHeaderItemUid, Answer);
                isBusy = false;
            }
        }

        public override async Task SaveData()
        {
            // IsAnswered follows whether the text is non-empty, so clearing the text marks the
            // question unanswered.
            IsAnswered = !string.IsNullOrEmpty(Answer);
            if (ReportHeaderItemUid == null)
            {
                ReportHeaderItemUid = temporalReportItemUID ?? Guid.NewGuid().ToString();

                await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(new DO_ReportHeaderItem
                {
                    ReportHeaderItemUid = ReportHeaderItemUid,
                    ChangedAt = DateTime.UtcNow,
                    CreatedAt = DateTime.UtcNow,
                    Enabled = true,
                    ReportHeaderItemComment = "",
                    UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                    ReportUid = ReportUid,
                    TemplateHeaderItemUid = TemplateHeaderItemUid,
                    ScoreUid = "F95A91CD-EC74-EA11-80F9-0050562E716F",
                    AnswerValue = Answer,
                    IsConditional=IsConditional,
                    ConditionalParentUID=ConditionalParentUID,
                    ConditionalParentValue=ConditionalParentValue
                }).ConfigureAwait(false);
            }
            else
            {
                // Only ChangedAt and AnswerValue are rewritten. A null Answer is stored as an
                // empty string here, while the insert branch stores Answer as it is.
                await GlobalKeys.ReportsDatabase.ExecuteAsync("UPDATE " + nameof(DO_ReportHeaderItem) +
                        " " +
                        String.Format("SET {0}=?,", "ChangedAt") +
                        "AnswerValue=? " +
                        "WHERE ReportHeaderItemUid=?", DateTime.UtcNow, Answer ?? "", ReportHeaderItemUid)
                    .ConfigureAwait(false);
            }
        }
    }
}
