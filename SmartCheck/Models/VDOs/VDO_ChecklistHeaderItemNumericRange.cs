/*
 * Holds a numeric header answer that must fall inside an allowed range and is scored against a
 * narrower pass range. When editing ends, OnEntryEndEdit discards text that does not parse.
 * Otherwise CheckScore validates the value, sets RangeIndicator and ScoreUid, and SaveData writes
 * the row to the reports database: it inserts on the first save and updates afterwards. Answer,
 * ScoreUid and ReportHeaderItemUid are shared across these steps, so CheckScore has to run before
 * SaveData for the stored score to match the stored answer.
 */
using AsyncAwaitBestPractices.MVVM;
using SmartCheck.Common;
using SmartCheck.Localization;
using SmartCheck.Models.DOs;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SmartCheck.Models.VDOs
{
    /// <summary>
    /// Vdo que maneja una cabecera de checklist de respuesta numerica con rango
    /// </summary>
    public class VDO_ChecklistHeaderItemNumericRange : VDO_ChecklistHeaderItem, IScoreValidator
    {
        private Color rangeIndicator;
        private string answer;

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
                // OnAnswered fires on every assignment, including the null that CheckScore writes
                // for a rejected value and the empty string that ClearAnswer writes.
                SetProperty(ref answer, value);
                OnAnswered?.Invoke(TemplateHeaderItemUid, value);
            }

        }

        /// <summary>
        /// Comando que se llama cuando acaba la edición de texto
        /// </summary>
        public IAsyncCommand EntryEndEdit { get; set; }

        /// <summary>
        /// Uid del Score que se cargará en la tabla Reports y que se mostrará en la parte de resultados
        /// </summary>
        public string ScoreUid { get; set; }
        /// <summary>
        /// Item con información supletoria al preguntado
        /// </summary>
        public VDO_ChecklistItemNumericRange Item { get; set; }

        /// <summary>
        /// Rango mínimo
        /// </summary>
        public string RangeMin { get; set; }

        /// <summary>
        /// Rango máximo        
        /// </summary>
        public string RangeMax { get; set; }

        /// <summary>
        /// Rango verdadero mínimo
        /// </summary>
        public string RangeTrueMin { get; set; }

        /// <summary>
        /// Rango verdadero máximo
        /// </summary>
        public string RangeTrueMax { get; set; }

        /// <summary>
        /// Uid del Score cuando el resultado es verdadero
        /// </summary>
        public String TrueScoreUid { get; set; }

        /// <summary>
        /// Uid del score cuando el resultado es falso
        /// </summary>
        public String FalseScoreUid { get; set; }

        /// <summary>
        /// Parametro que rellenamos con los rangos para acortar código
        /// </summary>
        public string Range { get; set; }


        public VDO_ChecklistHeaderItemNumericRange() :base()
        {
            IsQuestionToAnswer = true;
            // Edit end is bound to OnEntryEndEdit, which is the path that runs CheckScore before
            // saving.
            EntryEndEdit = new AsyncCommand(OnEntryEndEdit);
        }


        /// <summary>
        /// Color del Light
        /// </summary>
        public Color RangeIndicator
        {
            get
            {
                return rangeIndicator;
            }
            set
            {
                SetProperty(ref rangeIndicator, value);
            }
        }

        /// <summary>
        /// Borra la respuesta dada y guarda
        /// </summary>
        public override async void ClearAnswer()
        {
            // Setting Answer already raises OnAnswered with the empty string, so listeners are
            // notified twice before the row is saved with IsAnswered false.
            Answer = string.Empty;
            OnAnswered?.Invoke(TemplateHeaderItemUid, string.Empty);
            await SaveData();
        }

        public Task OnEntryEndEdit()
        {
            // Uses the default float.TryParse overload. Empty input passes, so a cleared answer is
            // still scored and saved, while text that does not parse is blanked without touching
            // the database.
            if (string.IsNullOrEmpty(Answer) || float.TryParse(Answer, out var t))
            {
                CheckScore();
                return SaveData();
            }
            
            Answer = string.Empty;
            
            return Task.CompletedTask;
        }

        
        /// <summary>
        /// Virtual so subclasses can replace the scoring. It starts from green and TrueScoreUid,
        /// which is the result left when the answer is blank, does not parse, or neither pass limit
        /// parses.
        /// </summary>
        public virtual void CheckScore()
        {
            RangeIndicator = Color.Green;
            ScoreUid = TrueScoreUid;
            if (string.IsNullOrWhiteSpace(Answer))
            {
                return;
            }
            // A ".00" limit is rewritten in place to "0", so the property itself changes and later
            // calls see "0".
            if (!string.IsNullOrEmpty(RangeMin) && RangeMin.Equals(".00"))
            {
                RangeMin = "0";
            }

            if (!string.IsNullOrEmpty(RangeMax) && RangeMax.Equals(".00"))
            {
                RangeMax = "0";
            }
            // A comma is turned into a point and the text is parsed with the en-US culture, so
            // "12,5" and "12.5" both give 12.5.
            if (float.TryParse(!string.IsNullOrEmpty(Answer) ? Answer.Replace(",", ".") : "", GlobalKeys.NumericStyles, GlobalKeys.EnUsCulture, out var answerValue))
            {
                bool min = float.TryParse(RangeMin, GlobalKeys.NumericStyles, GlobalKeys.EnUsCulture, out var minimumValue);
                
                bool max = float.TryParse(RangeMax, GlobalKeys.NumericStyles, GlobalKeys.EnUsCulture, out var maximumValue);
                
                bool minTrue = float.TryParse(RangeTrueMin, GlobalKeys.NumericStyles, GlobalKeys.EnUsCulture, out var trueMinimumValue);
                
                bool maxTrue = float.TryParse(RangeTrueMax, GlobalKeys.NumericStyles, GlobalKeys.EnUsCulture, out var trueMaximumValue);
                
                // The outer limits reject a value outright. With RangeMin "0" and RangeMax "100",
                // an answer of 120 shows the alert, clears Answer and returns with the green and
                // TrueScoreUid defaults, so the following SaveData stores it as unanswered. When
                // neither limit parses, nothing is rejected.
                if (min & max)
                {
                    if (answerValue < minimumValue || answerValue > maximumValue)
                    {
                        // The alert is not awaited, so Answer is cleared and the method returns
                        // while the dialog is still open.
                        Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, $"{AppResources.txt_InvalidNumericRange} [{RangeMin} - {RangeMax}]", AppResources.txt_Accept);
                        Answer = null;
                        return;
                    }
                }else if(min && !max)
                {
                    if (answerValue < minimumValue)
                    {
                        Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, $"{AppResources.txt_InvalidNumericRange} > {minimumValue}", AppResources.txt_Accept);
                        Answer = null;
                        return;
                    }
                }
                else if (max && !min)
                {
                    if (answerValue > maximumValue)
                    {
                        Application.Current.MainPage.DisplayAlert(AppResources.txt_Attention, $"{AppResources.txt_InvalidNumericRange} < {maximumValue}", AppResources.txt_Accept);
                        Answer = null;
                        return;
                    }
                }
                // Pass limits are inclusive. With RangeTrueMin "10" and RangeTrueMax "50", 25.5
                // turns green with TrueScoreUid and 60 turns red with FalseScoreUid. If only one
                // limit parses, only that side is checked.
                if (minTrue & maxTrue)
                {
                    if (answerValue >= trueMinimumValue && answerValue <= trueMaximumValue)
                    {
                        RangeIndicator = Color.Green;
                        ScoreUid = TrueScoreUid;
                    }
                    else
                    {
                        RangeIndicator = Color.Red;
                        ScoreUid = FalseScoreUid;
                    }
                }
                else if (minTrue && !maxTrue)
                {
                    if(answerValue >= trueMinimumValue)
                    {
                        RangeIndicator = Color.Green;
                        ScoreUid = TrueScoreUid;
                    }
                    else
                    {
                        RangeIndicator = Color.Red;
                        ScoreUid = FalseScoreUid;
                    }
                }
                else if (maxTrue && !minTrue)
                {
                    if (answerValue <= trueMaximumValue)
                    {
                        RangeIndicator = Color.Green;
                        ScoreUid = TrueScoreUid;
                    }
                    else
                    {
                        RangeIndicator = Color.Red;
                        ScoreUid = FalseScoreUid;
                    }
                }
            }

        }

        public async override Task SaveData()
        {
            // An empty or null Answer, including one cleared by CheckScore, is stored with
            // IsAnswered false.
            IsAnswered = !string.IsNullOrEmpty(Answer);
            if(ReportHeaderItemUid == null)
            {
                // On the first save the temporal uid is reused if one was assigned, otherwise a
                // new GUID is made. It is kept on the object, so every later save takes the update
                // branch.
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
                // Later saves change only ChangedAt (UTC in the sortable "s" format), AnswerValue
                // and ScoreUid. Null values are sent as empty strings, whereas the insert stores
                // Answer as it is.
                string textUpdate = "UPDATE DO_ReportHeaderItem " +
                $"SET {nameof(DO_ReportHeaderItem.ChangedAt)}='{DateTime.UtcNow:s}'," +
                $"{nameof(DO_ReportHeaderItem.AnswerValue)}=?,";

                textUpdate += "    ScoreUid = ? WHERE ReportHeaderItemUid=?";
                await GlobalKeys.ReportsDatabase.ExecuteAsync(textUpdate, Answer ?? "", ScoreUid ?? "", ReportHeaderItemUid ?? "").ConfigureAwait(false);
            }
        }
    }
}
