/*
 * Multiple-choice checklist question whose answer is one option picked from ItemsOptions. When the
 * option command runs, OnSelectedOption copies the option id and its score from SelectedOption,
 * raises OnAnswered and saves. SaveData stores the chosen id in QuestionOptionUid. It inserts the
 * row on the first save and later updates only the change time, option and score.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using SmartCheck.Common;
using SmartCheck.Models.DOs;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;

namespace SmartCheck.Models.VDOs
{
    public class VDO_ChecklistItemOptions : VDO_ChecklistItem, IOptionsQuestion
    {
        private VDO_ItemSelectorData selectedOption;
        public string QuestionGroupUid { get; set; }
        public string AnswerOption { get; set; }
        public string ScoreUid { get; set; }
        /// <summary>
        /// Raises no property-change notification; OnSelectedOption reads it, so it must be
        /// non-null when the command runs.
        /// </summary>
        public VDO_ItemSelectorData SelectedOption
        {
            get => selectedOption;
            set => selectedOption = value;
        }
        // Lista de las respuestas a seleccionar
        public List<VDO_ItemSelectorData> ItemsOptions { get; set; }
        // Comando que se ejecuta al seleccionar una opción
        public IAsyncCommand<string> OptionSelectedCommand { get; set; }

        /// <summary>
        /// Clears both the option and its score before saving, so the stored row ends with an empty
        /// QuestionOptionUid and ScoreUid; SelectedOption is left as it was.
        /// </summary>
        public override async void ClearAnswer()
        {
            AnswerOption = string.Empty;
            ScoreUid = string.Empty;
            OnAnswered?.Invoke(TemplateItemUid, string.Empty);
            await SaveData();

            base.ClearAnswer();
        }

        public VDO_ChecklistItemOptions()
        {
            IsQuestionToAnswer = true;
            OptionSelectedCommand = new AsyncCommand<string>(OnSelectedOption);
        }

        /// <summary>
        /// The command argument is not used; both the option id and the score come from
        /// SelectedOption.
        /// </summary>
        public Task OnSelectedOption(string questionOptionUid)
        {
            AnswerOption = SelectedOption.QuestionOptionUid;
            ScoreUid = SelectedOption.ScoreUid;

            OnAnswered?.Invoke(TemplateItemUid, AnswerOption);
            return SaveData();
        }

        public override async Task SaveData()
        {
            // IsAnswered depends only on whether an option id is set.
            IsAnswered = !string.IsNullOrEmpty(AnswerOption);
            if (ReportItemUid == null)
            {
                // Assigned before the insert is awaited, so later saves update this row;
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
                    ScoreUid = ScoreUid,
                    TemplateItemUid = TemplateItemUid,
                    QuestionOptionUid = AnswerOption,
                    IsConditional = IsConditional,
                    ConditionalParentUID = ConditionalParentUID,
                    ConditionalParentValue = ConditionalParentValue,
                }).ConfigureAwait(false);
            }
            else
            {
                // Table and column names come from nameof, so they follow the DO_ReportItem
                // members; null values are written as empty strings.
                await GlobalKeys.ReportsDatabase.ExecuteAsync(
                    $"UPDATE {nameof(DO_ReportItem)} " +
                    $"SET {nameof(DO_ReportItem.ChangedAt)}=?," +
                    $"{nameof(DO_ReportItem.QuestionOptionUid)}=?," +
                    $"{nameof(DO_ReportItem.ScoreUid)}=? " +
                    "WHERE ReportItemUid=?",
                    DateTime.UtcNow, AnswerOption ?? string.Empty, ScoreUid ?? string.Empty, ReportItemUid).ConfigureAwait(false);
            }
        }
    }
}
