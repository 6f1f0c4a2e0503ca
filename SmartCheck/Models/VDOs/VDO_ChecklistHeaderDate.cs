using AsyncAwaitBestPractices.MVVM;
using SmartCheck.Common;
using SmartCheck.Models.DOs;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SmartCheck.Models.VDOs
{
    /// <summary>
    /// Clase para crear elementos de cabeceras de tipo fecha en checklists
    /// </summary>
    public class VDO_ChecklistHeaderDate : VDO_ChecklistHeaderItem
    {
        /// <summary>
        /// Respuesta de tipo fecha cuando la hay
        /// </summary>
        public DateTime? DateTimeAnswer { get; set; }

        /// <summary>
        /// Fecha que está seleccionada
        /// </summary>
        public DateTime? SelectedDate { get; set; }

        /// <summary>
        /// Comando para detectar cambio en componente de fecha
        /// </summary>
        public Command<DateTime?> OnDateChanged { get; set; }

        /// <summary>
        /// Formato de fecha esperado
        /// </summary>
        public string DateFormat { get; set; } = "dd /MM /yyyy";

        public VDO_ChecklistHeaderDate() : base()
        {
            // Date headers always count as questions to answer.
            IsQuestionToAnswer = true;
            OnDateChanged = new Command<DateTime?>(OnDateChangedCommand );
        }

        /// <summary>
        /// Detección de cambio en componente de fecha
        /// </summary>
        /// <param name="date">Nueva fecha</param>
        public async void OnDateChangedCommand(DateTime? date)
        {
            DateTimeAnswer = date;
            // Listeners hear the new value before it is saved. A null date is sent as an empty
            // string.
            OnAnswered?.Invoke(TemplateHeaderItemUid, date?.ToString("yyyy-MM-dd HH:mm:ss.fff") ?? "");
            await SaveData();
        }

        /// <summary>
        /// Borrar respuesta dada
        /// </summary>
        public async override void ClearAnswer()
        {
            DateTimeAnswer = null;
            OnAnswered?.Invoke(TemplateHeaderItemUid, string.Empty);
            await SaveData();
        }

        /// <summary>
        /// Guardamos los datos en la base de datos
        /// </summary>
        /// <returns></returns>
        public async override Task SaveData()
        {
            // IsAnswered follows the current answer before anything is written.
            IsAnswered = DateTimeAnswer != null;
            // The first save inserts a row, reusing temporalReportItemUID when set or else a new
            // Guid. Later saves only update ChangedAt and AnswerValue on that same row.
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
                    TemplateHeaderItemUid = TemplateHeaderItemUid,
                    UserUid = GlobalKeys.UserAuth.UserAuthServicios.UserUid,
                    ReportUid = ReportUid,
                    AnswerValue = DateTimeAnswer?.ToString("yyyy-MM-dd HH:mm:ss.fff") ?? "",
                    ScoreUid = "F95A91CD-EC74-EA11-80F9-0050562E716F",//HardCoded para el NoScore
                    IsConditional = this.IsConditional,
                    ConditionalParentUID = this.ConditionalParentUID,
                    ConditionalParentValue = this.ConditionalParentValue
                }).ConfigureAwait(false);
            }
            else
            {
                // ChangedAt is embedded in the sortable "s" form in UTC, while the answer and the
                // uid are bound.
                await GlobalKeys.ReportsDatabase.ExecuteAsync(
                        $"UPDATE {nameof(DO_ReportHeaderItem)} SET {nameof(DO_ReportHeaderItem.ChangedAt)}='{DateTime.UtcNow:s}',{nameof(DO_ReportHeaderItem.AnswerValue)}=? " +
                        $"WHERE ReportHeaderItemUid=?",
                        DateTimeAnswer?.ToString("yyyy-MM-dd HH:mm:ss.fff") ?? "", ReportHeaderItemUid ?? "").ConfigureAwait(false);
            }
        }
    }
}
