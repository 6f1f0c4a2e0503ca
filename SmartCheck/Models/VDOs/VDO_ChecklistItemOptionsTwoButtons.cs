/*
 * Option question shown as two buttons, each tied to a VDO_ItemSelectorData option. Choosing a
 * button runs OnSelectedOption with the option id, which stores it, colors the buttons through
 * CheckScore, raises OnAnswered and saves. SaveData works out ScoreUid from the answer through the
 * virtual AnswerCheckScore before writing the row, so a subclass that adds buttons only overrides
 * the two lookup methods. Option1 and Option2 must be set before any of these run, since both
 * lookups read them.
 */
using System;
using AsyncAwaitBestPractices.MVVM;
using SmartCheck.Common;
using SmartCheck.Helpers;
using SmartCheck.Models.DOs;
using System.Threading.Tasks;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace SmartCheck.Models.VDOs
{
    public class VDO_ChecklistItemOptionsTwoButtons : VDO_ChecklistItem, IOptionsQuestion, IScoreValidator
    {
        private Color option1Color;
        private Color option2Color;
        public string QuestionGroupUid { get; set; }
        public string AnswerOption { get; set; }
        public VDO_ItemSelectorData Option1 { get; set; }
        public VDO_ItemSelectorData Option2 { get; set; }
        /// <summary>
        /// Each setter raises PropertyChanged on every assignment, even when the color does not
        /// change.
        /// </summary>
        public Color Option1Color { 
            get => option1Color; 
            set { option1Color = value; OnPropertyChanged(nameof(Option1Color)); } }
         public Color Option2Color { 
            get => option2Color; 
            set { option2Color = value; OnPropertyChanged(nameof(Option2Color)); } }
        public IAsyncCommand<string> OptionSelectedCommand { get; set; }
        public string ScoreUid { get; set; }
        
        public VDO_ChecklistItemOptionsTwoButtons()
        {
            IsQuestionToAnswer = true;
            OptionSelectedCommand = new AsyncCommand<string>(OnSelectedOption);
        }

        /// <summary>
        /// The buttons are reset to white before saving. An empty answer matches no option unless
        /// an option id is itself empty, so the score is saved as empty. base.ClearAnswer runs only
        /// after the awaited save.
        /// </summary>
        public override async void ClearAnswer()
        {
            AnswerOption = string.Empty;
            Option1Color = Color.White;
            Option2Color = Color.White;
            OnAnswered?.Invoke(TemplateItemUid, string.Empty);
            await SaveData();

            base.ClearAnswer();
        }

        public Task OnSelectedOption(string questionOptionUid)
        {
            // The command argument is the chosen option id and becomes the answer directly.
            AnswerOption = questionOptionUid;
            CheckScore();
            OnAnswered?.Invoke(TemplateItemUid, AnswerOption);
            return SaveData();
        }
        public override async Task SaveData()
        {
            // Recomputed on every save, so the stored score always matches the current
            // AnswerOption.
            ScoreUid = AnswerCheckScore();
            IsAnswered = !string.IsNullOrEmpty(AnswerOption);
            if (ReportItemUid == null)
            {
                // Assigned before the insert is awaited, so later saves take the UPDATE branch;
                // temporalReportItemUID is reused when present.
                ReportItemUid = temporalReportItemUID ?? Guid.NewGuid().ToString();
                await GlobalKeys.ReportsDatabase.InsertOrReplaceAsync(new DO_ReportItem
                {
                    ReportItemUid = ReportItemUid,
                    ChangedAt = DateTime.UtcNow,
                    CreatedAt = DateTime.UtcNow,
                    Enabled = true,
                    ReportItemComment = "",
                    UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                    ReportUid = ReportUid,
                    TemplateItemUid = TemplateItemUid,
                    ScoreUid = ScoreUid,
                    QuestionOptionUid = AnswerOption,
                    IsConditional = IsConditional,
                    ConditionalParentUID = ConditionalParentUID,
                    ConditionalParentValue = ConditionalParentValue,
                }).ConfigureAwait(false);
            }
            else
            {
                await GlobalKeys.ReportsDatabase.ExecuteAsync(
                    $"UPDATE {nameof(DO_ReportItem)} " +
                    $"SET {nameof(DO_ReportItem.ChangedAt)}=?," +
                    $"{nameof(DO_ReportItem.QuestionOptionUid)}=?," +
                    $"{nameof(DO_ReportItem.ScoreUid)}=? " +
                    "WHERE ReportItemUid=?",
                    DateTime.UtcNow, AnswerOption ?? string.Empty, ScoreUid ?? string.Empty, ReportItemUid).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Virtual so the three-button subclass can color a third option. The selected button takes
        /// its score color, the other turns white, and an answer that matches neither option
        /// changes nothing.
        /// </summary>
        public virtual void CheckScore()
        {
            if (AnswerOption == Option1.QuestionOptionUid)
            {
                Option1Color = ColorScoreTools.GetColorFromScoreUid(Option1.ScoreUid);
                Option2Color = Color.White;
            }
            else if (AnswerOption == Option2.QuestionOptionUid)
            {
                Option1Color = Color.White;
                Option2Color = ColorScoreTools.GetColorFromScoreUid(Option2.ScoreUid);
            }
        }
        
        /// <summary>
        /// Returns the score of the option whose id equals AnswerOption, checking Option1 first, or
        /// null when neither matches.
        /// </summary>
        public virtual string AnswerCheckScore()
        {
            if (AnswerOption == Option1.QuestionOptionUid)
                return Option1.ScoreUid;

            if (AnswerOption == Option2.QuestionOptionUid)
                return Option2.ScoreUid;

            return null;
        }
    }
}
