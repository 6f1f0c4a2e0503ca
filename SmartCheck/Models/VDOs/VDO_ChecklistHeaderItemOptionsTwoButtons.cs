/*
 * Backs a header question answered by choosing one of two options, each carrying a question option
 * uid and a score uid. A selection goes through OnSelectedOption, which stores the chosen uid,
 * raises OnAnswered, recolours the two buttons with CheckScore and then persists with SaveData.
 * SaveData derives ScoreUid from AnswerCheckScore, so both helpers must map an answer to an option
 * the same way. ClearAnswer blanks the answer and both colours, then saves the same way. The first
 * save inserts a report header item row and keeps its uid, and later saves update only the change
 * time, option and score of that row.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using SmartCheck.Common;
using SmartCheck.Features.PopupInformation;
using SmartCheck.Helpers;
using SmartCheck.Models.DOs;
using Xamarin.Forms;

namespace SmartCheck.Models.VDOs
{
	public class VDO_ChecklistHeaderItemOptionsTwoButtons : VDO_ChecklistHeaderItem, IOptionsQuestion, IScoreValidator
    {
        private Color option1Color;
        public string QuestionGroupUid { get; set; }
        public string AnswerOption { get; set; }

        public VDO_ItemSelectorData Option1 { get; set; }

        public VDO_ItemSelectorData Option2 { get; set; }

        private Color option2Color;
        public Color Option1Color { get => option1Color; set { option1Color = value; OnPropertyChanged("Option1Color"); } }

        public Color Option2Color { get => option2Color; set { option2Color = value; OnPropertyChanged("Option2Color"); } }

        public IAsyncCommand<string> OptionSelectedCommand { get; set; }
        public string ScoreUid { get; set; }

        public VDO_ChecklistHeaderItemOptionsTwoButtons()
        {
            IsQuestionToAnswer = true;
            OptionSelectedCommand = new AsyncCommand<string>(OnSelectedOption);
        }

        /// <summary>
        /// Declared async void, so callers cannot await the save. The blank answer usually matches
        /// neither option, so the save that follows stores no score.
        /// </summary>
        public override async void ClearAnswer()
        {
            AnswerOption = string.Empty;
            Option1Color = Color.White;
            Option2Color = Color.White;
            OnAnswered?.Invoke(TemplateHeaderItemUid, string.Empty);
            await SaveData();
        }

        /// <summary>
        /// Colours change before the save starts, so the buttons show the choice while the database
        /// write is still pending. The returned task is the save itself.
        /// </summary>
        public Task OnSelectedOption(string questionOptionUid)
        {
            AnswerOption = questionOptionUid;
            OnAnswered?.Invoke(TemplateHeaderItemUid, AnswerOption);
            CheckScore();
            return SaveData();
        }

        public override async Task SaveData()
        {
            // Recomputed on every save, so an answer that matches no option stores a null score on
            // insert and an empty string on update.
            ScoreUid = AnswerCheckScore();

            IsAnswered = !string.IsNullOrEmpty(AnswerOption);

            // A null uid means no row has been written yet. The uid is assigned before the insert,
            // so every later save takes the UPDATE branch. temporalReportItemUID is reused when
            // set; otherwise a fresh GUID is made.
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
                    ScoreUid = ScoreUid,
                    QuestionOptionUid = AnswerOption,
                    IsConditional=IsConditional,
                    ConditionalParentUID=ConditionalParentUID,
                    ConditionalParentValue=ConditionalParentValue
                }).ConfigureAwait(false);
            }
            else
            {
                // Rewrites only ChangedAt, QuestionOptionUid and ScoreUid, so the comment,
                // creation time and conditional fields keep their inserted values. Null values are
                // sent as empty strings.
                await GlobalKeys.ReportsDatabase.ExecuteAsync("UPDATE " + nameof(DO_ReportHeaderItem) +
                                                          String.Format(" SET {0}=?,{1}=?,{2}=? ", "ChangedAt", nameof(DO_ReportHeaderItem.QuestionOptionUid), nameof(DO_ReportHeaderItem.ScoreUid)) +
                                                          "WHERE ReportHeaderItemUid=?", DateTime.UtcNow, AnswerOption ?? "", ScoreUid ?? "", ReportHeaderItemUid)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Option1 is tested first, so if both options share a uid the first one wins. For example,
        /// an answer equal to Option2's uid paints Option1 white and Option2 in the colour for
        /// Option2.ScoreUid. An answer matching neither option leaves both colours unchanged, which
        /// is why ClearAnswer sets white itself.
        /// </summary>
        public virtual void CheckScore()
        {
            if (this.AnswerOption == Option1.QuestionOptionUid)
            {
                Option1Color = ColorScoreTools.GetColorFromScoreUid(Option1.ScoreUid);
                Option2Color = Color.White;
                return;
            }

            if (this.AnswerOption == Option2.QuestionOptionUid)
            {
                Option1Color = Color.White;
                Option2Color = ColorScoreTools.GetColorFromScoreUid(Option2.ScoreUid);
                return;
            }
        }

        /// <summary>
        /// Uses the same tests in the same order as CheckScore, so the stored score belongs to the
        /// coloured button. Returns null when no option matches.
        /// </summary>
        public virtual string AnswerCheckScore()
        {
            if (AnswerOption == Option1.QuestionOptionUid)
            {
                return Option1.ScoreUid;
            }
            if (AnswerOption == Option2.QuestionOptionUid)
            {
                return Option2.ScoreUid;
            }
            return null;
        }
    }
}
