using AsyncAwaitBestPractices.MVVM;
using SmartCheck.Common;
using SmartCheck.Models.DOs;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SmartCheck.Models.VDOs
{
    /// <summary>
    /// Numeric answer checked against a single operator and operand. TextColor and ScoreUid carry
    /// the result, and SaveData persists the text together with that ScoreUid.
    /// </summary>
    public class VDO_ChecklistHeaderItemNumeric : VDO_ChecklistHeaderItem, IScoreValidator
    {
        private string answer;

        public VDO_ChecklistHeaderItemNumeric() : base()
        {
            IsQuestionToAnswer = true;
            EntryEndEdit = new AsyncCommand(OnEntryEndEdit);
        }

        /// <summary>
        /// Respuesta dada, observable para que se actualice el checklist sin problemas
        /// </summary>
        public string Answer
        {
            get
            {
                return answer;
            }
            set
            {
                // Every assignment raises OnAnswered, including clears and the resets done after a
                // failed parse, so listeners also receive empty values.
                SetProperty(ref answer, value);
                OnAnswered?.Invoke(TemplateHeaderItemUid, value);
            }
        }

        /// <summary>
        /// Color del texto del resultado de la operación aplicada
        /// </summary>
        private Color textColor;

        /// <summary>
        /// Color del texto del resultado de la operación aplicada
        /// </summary>
        public Color TextColor
        {
            get
            {
                return textColor;
            }
            set
            {
                SetProperty(ref textColor, value);
            }
        }

        /// <summary>
        /// Uid de la operación que ha de resultar verdadera para un correcto resultado
        /// </summary>
        public String OperatorUid { get; set; }

        /// <summary>
        /// Valor a respetar en la operación
        /// </summary>
        public string OperandValue { get; set; }

        /// <summary>
        /// Uid del score cuando resulte el true
        /// </summary>
        public String TrueScoreUid { get; set; }

        /// <summary>
        /// Uid del score cuando resulte el false
        /// </summary>
        public String FalseScoreUid { get; set; }

        /// <summary>
        /// Tipo de teclado para decimales y enteros, propiedad de Xamarin Forms.
        /// </summary>
        public Keyboard TypeKeyboard { get; set;}

        /// <summary>
        /// Comando que se llama cuando acaba la edición de texto
        /// </summary>
        public IAsyncCommand EntryEndEdit { get; set; }

        /// <summary>
        /// Uid del Score que se cargará en la tabla Reports y que se mostrará en la parte de resultados
        /// </summary>
        public string ScoreUid { get; set; }

        /// <summary>
        /// Unidad para mostrar en el label de la respuesta
        /// </summary>
        public string UnitOperand { get; set; }

        /// <summary>
        /// Borra la respuesta dada y guarda
        /// </summary>
        public override async void ClearAnswer()
        {
            Answer = string.Empty;
            // The Answer setter has already raised OnAnswered with the empty string, so listeners
            // get it a second time here. Being async void, callers cannot await the save or
            // observe its exceptions.
            OnAnswered?.Invoke(TemplateHeaderItemUid, string.Empty);
            await SaveData();
        }

        /// <summary>
        /// Es llamado al acabar la edición de texto
        /// </summary>
        /// <returns></returns>
        public Task OnEntryEndEdit()
        {
            // An empty answer is accepted so that clearing the field is still scored and saved.
            // Text that does not parse in the current culture is dropped without any database
            // write.
            if (string.IsNullOrEmpty(Answer) || float.TryParse(Answer, out var t))
            {
                CheckScore();
                return SaveData();
            }
            
            // Clearing through the property also raises OnAnswered with the empty string.
            Answer = string.Empty;
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// Método que comprueba score y emite la respuesta dada
        /// </summary>
        public void CheckScore()
        {
            // Green and TrueScoreUid are the defaults. They stay in place for a blank answer, an
            // unparsable answer or operand, or an unrecognised operator.
            TextColor = Color.Green;
            ScoreUid = TrueScoreUid;
            if (string.IsNullOrWhiteSpace(Answer))
            {
                return;
            }
            // The normalised value is written back to OperandValue, so it persists for later
            // checks.
            if (!string.IsNullOrEmpty(OperandValue) && OperandValue.Equals(".00")) {
                OperandValue = "0";
            }

            // Commas become dots before parsing with the en-US culture, so "2,5" and "2.5" both
            // read as 2.5. An operand that does not parse skips scoring entirely.
            if (float.TryParse(!string.IsNullOrEmpty(Answer) ? Answer.Replace(",", ".") : "", GlobalKeys.NumericStyles, GlobalKeys.EnUsCulture, out float answerValue) && float.TryParse(OperandValue, GlobalKeys.NumericStyles, GlobalKeys.EnUsCulture, out float operandValue))
            {
                // Only a strictly smaller answer fails, so equality passes. With operand 10, an
                // answer of 10 is green and 9.9 is red.
                if (OperatorUid == GlobalKeys.MoreThan)
                {
                    if (answerValue < operandValue)
                    {
                        TextColor = Color.Red;
                        ScoreUid = FalseScoreUid;
                    }

                    return;
                }
                // Only a strictly larger answer fails. With operand 10, an answer of 10 is green
                // and 10.1 is red.
                if (OperatorUid == GlobalKeys.LessThan)
                {
                    if (answerValue > operandValue)
                    {
                        TextColor = Color.Red;
                        ScoreUid = FalseScoreUid;
                    }

                    return;
                }
                // This fails only on exact float equality after parsing, so "5" and "5.0" both
                // count as equal to 5.
                if(OperatorUid == GlobalKeys.Distinct)
                {
                    if (answerValue == operandValue)
                    {
                        TextColor = Color.Red;
                        ScoreUid = FalseScoreUid;
                    }

                    return;
                }
                // The defaults set at the start remain, so the answer is stored with TrueScoreUid.
                Console.WriteLine("ERROR OPERATOR UID NOT RECOGNIZED "+OperatorUid);
                
            }

        }

        public async override Task SaveData()
        {
            // This repeats the parse check so direct callers also cannot store non-numeric text.
            // Invalid text marks the item unanswered and clears it without writing.
            if (string.IsNullOrEmpty(Answer) || float.TryParse(Answer, out float t))
            {
                IsAnswered = !string.IsNullOrEmpty(Answer);
                if (ReportHeaderItemUid == null)
                {
                    // The uid is assigned before the insert, so every later save takes the UPDATE
                    // branch. A pending temporalReportItemUID is reused in preference to a new
                    // GUID.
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
                        ScoreUid = ScoreUid,
                        AnswerValue = Answer,
                        IsConditional = this.IsConditional,
                        ConditionalParentUID = this.ConditionalParentUID,
                        ConditionalParentValue = this.ConditionalParentValue
                    }).ConfigureAwait(false);
                }
                else
                {
                    // ChangedAt is embedded as sortable "s" text, while the answer, score and key
                    // are bound parameters. Null values are stored as empty strings.
                    string updateSql = "UPDATE DO_ReportHeaderItem " +
                    $"SET {nameof(DO_ReportHeaderItem.ChangedAt)}='{DateTime.UtcNow:s}'," +
                    $"{nameof(DO_ReportHeaderItem.AnswerValue)}=?, ";

                    updateSql += "    ScoreUid = ? WHERE ReportHeaderItemUid=?";
                    await GlobalKeys.ReportsDatabase.ExecuteAsync(updateSql, Answer ?? "", ScoreUid ?? "", ReportHeaderItemUid ?? "").ConfigureAwait(false);
                }

            }
            else
            {
                IsAnswered = false;
                Answer = string.Empty;
            }
        }
}
}
