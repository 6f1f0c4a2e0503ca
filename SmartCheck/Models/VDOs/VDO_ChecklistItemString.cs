/*
 * Backs a free-text checklist question whose answer comes from a text popup or a scanned QR code
 * and is stored as AnswerValue in the question's report item row. Each input path sets Answer,
 * raises OnAnswered with the text and then calls SaveData, which derives IsAnswered from whether
 * the text is non-empty and inserts or updates the row.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Reactive.Linq;
using SmartCheck.Common;
using SmartCheck.Features.Popups;
using SmartCheck.Models.VDOs;
using SmartCheck.Services.QR_Reader;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SmartCheck.Models.DOs;
using SQLite;
using AsyncAwaitBestPractices.MVVM;
namespace SmartCheck.Models.VDOs
{
    public class VDO_ChecklistItemString : VDO_ChecklistItem
    {

        string answer;
        /// <summary>
        /// Raises the change notification on every set, even when the value is unchanged.
        /// </summary>
        public string Answer { get { return answer; } set { answer = value; OnPropertyChanged("Answer"); } }
        public VDO_ChecklistItemString()
        {
            IsQuestionToAnswer = true;
            WriteAnswerTextCommand = new AsyncCommand(WriteAnswerText);
        }
        public IAsyncCommand WriteAnswerTextCommand { get; set; }
        /// <summary>
        /// As an async void override, it awaits saving the empty answer before the base clear runs,
        /// but callers cannot await or observe its completion.
        /// </summary>
        public async override void ClearAnswer()
        {
            Answer = string.Empty;
            OnAnswered?.Invoke(TemplateItemUid, string.Empty);
            await SaveData();
            base.ClearAnswer();
        }

        /// <summary>
        /// Skipped while a scan is already running or another report action holds the busy flag.
        /// Only a Correct result with non-empty text changes the answer; each error result shows
        /// its own alert and leaves Answer as it was.
        /// </summary>
        protected override async Task ReadQR()
        {

            if (!QR_Reader.IsScanningQR() && !Shared.Instance.IsBusyFromReportActions)
            {
                Shared.Instance.IsBusyFromReportActions = true;
                (QR_Reader.QRResultRead resultRead, string answerValue) readQR = await QR_Reader.ReadQR(QR_Reader.QRTypesToRead.Text);

                if (readQR.resultRead == QR_Reader.QRResultRead.Correct && !string.IsNullOrEmpty(readQR.answerValue))
                {
                    Answer = readQR.answerValue;
                    OnAnswered?.Invoke(TemplateItemUid, Answer);
                    await SaveData().ConfigureAwait(false);
                }
                else
                if (readQR.resultRead == QR_Reader.QRResultRead.ErrorIsNotSameType)
                {
                    QR_Reader.DisplayAlertErrorQRIsNotSameType("typeTexto");
                }
                else
                if (readQR.resultRead == QR_Reader.QRResultRead.ErrorNoCameraPermission)
                {
                    QR_Reader.DisplayAlertErrorQR_NoPermissions();
                }
                else
                if (readQR.resultRead == QR_Reader.QRResultRead.Error)
                {
                    QR_Reader.DisplayAlertErrorOnReadingQR();
                }
                Shared.Instance.IsBusyFromReportActions = false;
            }
        }

        /// <summary>
        /// A null popup result keeps the previous Answer, yet OnAnswered and SaveData still run
        /// with that value.
        /// </summary>
        private async Task WriteAnswerText()
        {
            if (!Shared.Instance.IsBusyFromReportActions)
            {
                Shared.Instance.IsBusyFromReportActions = true;
                string answerTextValue = await QuestionTextPopup.GetAnswerTextQuestion(ItemName, Answer, true);
                if (answerTextValue != null)
                {
                    Answer = answerTextValue;
                }
                OnAnswered?.Invoke(TemplateItemUid, Answer);
                await SaveData();
                Shared.Instance.IsBusyFromReportActions = false;
            }
        }

        /// <summary>
        /// IsAnswered is recomputed on every save, so a null or empty Answer marks the question
        /// unanswered. The first save inserts the row; later saves update ChangedAt and
        /// AnswerValue.
        /// </summary>
        public async override Task SaveData()
        {
            IsAnswered = !string.IsNullOrEmpty(Answer);
            if (ReportItemUid == null)
            {
                ReportItemUid = temporalReportItemUID ?? System.Guid.NewGuid().ToString();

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
                    AnswerValue = Answer,
                    IsConditional = IsConditional,
                    ConditionalParentUID = ConditionalParentUID,
                    ConditionalParentValue = ConditionalParentValue
                }).ConfigureAwait(false);
            }
            else
            {
                await GlobalKeys.ReportsDatabase.ExecuteAsync($"UPDATE DO_ReportItem SET " +
                $"{nameof(DO_ReportItem.ChangedAt)}='{DateTime.UtcNow:s}',{nameof(DO_ReportItem.AnswerValue)}= ? " +
                $"WHERE ReportItemUid=?", Answer, ReportItemUid).ConfigureAwait(false);
            }
        }
    }
}
