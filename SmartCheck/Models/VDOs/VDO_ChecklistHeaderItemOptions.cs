using AsyncAwaitBestPractices.MVVM;
using SmartCheck.Common;
using SmartCheck.Models.DOs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SmartCheck.Models.VDOs
{
    /// <summary>
    /// Select-style question whose answer is one entry of ItemsOptions. The chosen option's uid and
    /// its ScoreUid are stored in the report header row.
    /// </summary>
    public class VDO_ChecklistHeaderItemOptions : VDO_ChecklistHeaderItem, IOptionsQuestion
    {
        public VDO_ChecklistHeaderItemOptions() : base()
        {
            IsQuestionToAnswer = true;
            OptionSelectedCommand = new AsyncCommand<string>(OnSelectedOption);
        }

        /// <summary>
        /// Uid de la opción seleccionada
        /// </summary>
        public string AnswerOption { get; set; }

        private VDO_ItemSelectorData selectedOption;

        /// <summary>
        /// Uid del Score que se cargará en la tabla Reports y que se mostrará en la parte de resultados
        /// </summary>
        public string ScoreUid { get; set; }

        /// <summary>
        /// Uid del grupo de opciones, necesario para respuestas tipo select
        /// </summary>
        public string QuestionGroupUid { get; set; }

        /// <summary>
        /// Opción seleccionada
        /// </summary>
        public VDO_ItemSelectorData SelectedOption
        {
            get
            {
                return selectedOption;
            }
            set
            {
                // The setter raises no change notification, so assigning it from code does not
                // refresh bindings.
                selectedOption = value;
            }
        }

        /// <summary>
        /// Comando de selección de opción, AsyncCommand(Extensión AsyncAwaitBestPractices.MVVM)
        /// </summary>
        public IAsyncCommand<string> OptionSelectedCommand { get; set; }

        /// <summary>
        /// Lista de opciones
        /// </summary>
        public List<VDO_ItemSelectorData> ItemsOptions { get; set; }

        /// <summary>
        /// Borra la opción seleccionada y guarda
        /// </summary>
        public async override void ClearAnswer()
        {
            AnswerOption = string.Empty;
            // The score is cleared together with the option, so the saved row holds empty values
            // for both.
            ScoreUid = string.Empty;
            OnAnswered?.Invoke(TemplateHeaderItemUid, string.Empty);
            await SaveData();
        }

        /// <summary>
        /// Al seleccionar una opción tenemos que guardar el score correspondiente a la Uid de esa opción seleccionada y también la Uid de la propia opción
        /// </summary>
        /// <param name="questionOptionUid">Uid de la opción seleccionada</param>
        /// <returns></returns>
        public Task OnSelectedOption(string questionOptionUid)
        {
            // The command argument is ignored. SelectedOption must already be set by the binding,
            // otherwise this line throws.
            AnswerOption = SelectedOption.QuestionOptionUid;
            ScoreUid = SelectedOption.ScoreUid;
            // OnAnswered receives the option uid, not the option text.
            OnAnswered?.Invoke(TemplateHeaderItemUid, AnswerOption);
            return SaveData();

        }

        /// <summary>
        /// Guardamos los datos de esta cabecera en la base de datos
        /// </summary>
        /// <returns></returns>
        public async override Task SaveData()
        {
            // An empty option uid marks the header unanswered, which is the state ClearAnswer
            // relies on.
            IsAnswered = !string.IsNullOrEmpty(AnswerOption);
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
                    ScoreUid = ScoreUid,
                    TemplateHeaderItemUid = TemplateHeaderItemUid,
                    QuestionOptionUid = AnswerOption,
                    IsConditional = this.IsConditional,
                    ConditionalParentUID = this.ConditionalParentUID,
                    ConditionalParentValue = this.ConditionalParentValue
                }).ConfigureAwait(false);
            }
            else
            {
                // The update touches only ChangedAt, QuestionOptionUid and ScoreUid. Null values
                // are written as empty strings.
                await GlobalKeys.ReportsDatabase.ExecuteAsync(
               $"UPDATE {nameof(DO_ReportHeaderItem)} SET {nameof(DO_ReportHeaderItem.ChangedAt)}='{DateTime.UtcNow:s}',{nameof(DO_ReportHeaderItem.QuestionOptionUid)}=?," +
               $"{nameof(DO_ReportHeaderItem.ScoreUid)}=? " +
               $"WHERE ReportHeaderItemUid=?",
               AnswerOption ?? "", ScoreUid ?? "", ReportHeaderItemUid ?? "").ConfigureAwait(false);
            }
        }

      
    }
}
