/*
 * Numeric checklist question whose text answer, typed or read from a numeric QR code, is checked,
 * scored against one configured operand and saved as a report item. Editing ends in
 * OnEntryEndEdit. It accepts empty or parseable input, runs CheckScore to pick TrueScoreUid or
 * FalseScoreUid and the text color, and then calls SaveData; unparseable input is cleared instead.
 * ReadQR feeds a successful scan into the same path. SaveData inserts a full DO_ReportItem row on
 * the first save and afterwards only updates that row's change time, answer and score.
 */
using System;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using SmartCheck.Common;
using SmartCheck.Helpers;
using SmartCheck.Models.DOs;
using SmartCheck.Services.QR_Reader;
using Xamarin.Forms;
using static SmartCheck.Services.QR_Reader.QR_Reader;
using static SmartCheck.Services.QR_Reader.QR_Reader.QRResultRead;
using static SmartCheck.Services.QR_Reader.QR_Reader.QRTypesToRead;

namespace SmartCheck.Models.VDOs
{
	public class VDO_ChecklistItemNumeric : VDO_ChecklistItem, IScoreValidator
	{
		private string answer;
		private Color textColor;

		public VDO_ChecklistItemNumeric()
		{
			IsQuestionToAnswer = true;
			EntryEndEdit = new AsyncCommand(OnEntryEndEdit);
		}

		public string Answer
		{
			get => answer;
			set
			{
				SetProperty(ref answer, value);
				// Raised on every assignment, including the empty string set when input is
				// rejected, so listeners see each change of the raw text.
				OnAnswered?.Invoke(TemplateItemUid, value);
			}
		}

		public Color TextColor { get => textColor; set => SetProperty(ref textColor, value); }
		public string OperatorUid { get; set; } // Menor > mayor < etc... 
		public string OperandValue { get; set; }
		public string TrueScoreUid { get; set; }
		public string FalseScoreUid { get; set; }
		public Keyboard TypeKeyboard { get; set; }
		public IAsyncCommand EntryEndEdit { get; set; }
		/// <summary>
		/// Holds the score CheckScore last chose; SaveData writes it as it stands.
		/// </summary>
		public string ScoreUid { get; set; }
		public string UnitOperand { get; set; }

		/// <summary>
		/// Async void, so callers cannot await it; base.ClearAnswer runs only after the emptied
		/// answer has been saved.
		/// </summary>
		public override async void ClearAnswer()
		{
			Answer = string.Empty;
			OnAnswered?.Invoke(TemplateItemUid, string.Empty);
			await SaveData();

			base.ClearAnswer();
		}

		protected override async Task ReadQR()
		{
			// No scan starts while another scan is running or another report action holds the
			// shared busy flag; this method holds the flag for the length of its own scan.
			if (!QR_Reader.IsScanningQR() && !Shared.Instance.IsBusyFromReportActions)
			{
				Shared.Instance.IsBusyFromReportActions = true;
				var (result, qrCode) = await QR_Reader.ReadQR(QRTypesToRead.Numeric);
				if (result == Correct && !string.IsNullOrEmpty(qrCode))
				{
					Answer = qrCode;
					// Goes through OnEntryEndEdit, so a scanned value gets the same parse check,
					// scoring and save as typed input.
					await OnEntryEndEdit().ConfigureAwait(false);
				}
				else if (result == ErrorIsNotSameType)
				{
					QR_Reader.DisplayAlertErrorQRIsNotSameType("typeNumeric");
				}
				else if (result == ErrorNoCameraPermission)
				{
					QR_Reader.DisplayAlertErrorQR_NoPermissions();
				}
				else if (result == Error)
				{
					QR_Reader.DisplayAlertErrorOnReadingQR();
				}
				// Reset after every outcome, failed scans included, so the next report action is
				// not blocked.
				Shared.Instance.IsBusyFromReportActions = false;
			}
		}

		public Task OnEntryEndEdit()
		{
			// Parses with the default styles and the current culture; an empty answer still
			// passes, so clearing the field is scored and saved as unanswered.
			if (string.IsNullOrEmpty(Answer) || float.TryParse(Answer, out var _))
			{
				CheckScore();
				return SaveData();
			}
			else
			{
				// Rejected text is wiped without saving, so the stored row keeps its previous
				// answer.
				Answer = string.Empty;
				return Task.CompletedTask;
			}
		}

		public void CheckScore()
		{
			// Starts in the passing state; only a parsed answer that breaks the operator rule
			// turns red with FalseScoreUid, so empty or unparseable input keeps TrueScoreUid.
			TextColor = Color.Green;
    
			ScoreUid = TrueScoreUid;
			if (string.IsNullOrWhiteSpace(Answer))
				return;

			// SI EL OPERANDO MANDA UN 0.00, ATENUAR A 0
			if (!string.IsNullOrEmpty(OperandValue))
				if (OperandValue.Equals(".00"))
					OperandValue = "0";

			// Commas become dots, then both sides are parsed with GlobalKeys.NumericStyles and
			// GlobalKeys.EnUsCulture; if either parse fails, the passing state set above stands.
			if (!float.TryParse(!string.IsNullOrEmpty(Answer) ? Answer.Replace(",", ".") : "", GlobalKeys.NumericStyles,
                GlobalKeys.EnUsCulture, out var answerValue) ||
                !float.TryParse(OperandValue, GlobalKeys.NumericStyles, GlobalKeys.EnUsCulture, out var operandValue))
            {
	            return;
            }

            // Valor a revizar < valor configurado (numero mayor que el valor a revizar)
            if (OperatorUid == GlobalKeys.MoreThan)
            {
				// Example: with operand 10, an answer of 9.5 fails, while 10 and 12 pass because
				// equality is allowed.
				if(answerValue < operandValue)
				{
                    TextColor = Color.Red;
                    ScoreUid = FalseScoreUid;
				}
                return;
            }
            
            // Valor a revizar > valor configurado (numero menor que el valor a revizar)
            if (OperatorUid == GlobalKeys.LessThan)
            {	
				// Example: with operand 10, an answer of 10.1 fails, while 10 or less passes.
				if(answerValue > operandValue)
				{
                    TextColor = Color.Red;
                    ScoreUid = FalseScoreUid;
				}
                return;
            }
            			
			// Valor a revizar != valor configurado
			if ( OperatorUid == GlobalKeys.Distinct )
            {	
				// Exact float equality: with operand 5, only an answer that parses to exactly 5
				// fails.
				if(answerValue == operandValue)
				{
                    TextColor = Color.Red;
                    ScoreUid = FalseScoreUid;
                }
                return;
            }
            
            // An unknown operator keeps the green TrueScoreUid result and is only logged to the
            // console.
            Console.WriteLine("ERROR OPERATOR UID NOT RECOGNIZED " + OperatorUid);
		}
		
		public override async Task SaveData()
        {
            // Same acceptance rule as OnEntryEndEdit, because ClearAnswer reaches SaveData
            // directly without that check.
            if (string.IsNullOrEmpty(Answer) || float.TryParse(Answer, out var _))
            {
                IsAnswered = !string.IsNullOrEmpty(Answer);
                if (ReportItemUid == null)
                {	
                    // The id is assigned before the insert is awaited, so any later save takes the
                    // UPDATE branch; a temporalReportItemUID, when present, is reused instead of a
                    // new GUID.
                    ReportItemUid = temporalReportItemUID ?? Guid.NewGuid().ToString();
                    await GlobalKeys.ReportsDatabase.
                        InsertOrReplaceAsync(new DO_ReportItem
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
                        AnswerValue = Answer,
                        IsConditional = IsConditional,
                        ConditionalParentUID = ConditionalParentUID,
                        ConditionalParentValue = ConditionalParentValue,
                    }).ConfigureAwait(false);
                }
                else
                {
                    string sql = "UPDATE DO_ReportItem " +
                                $"SET {nameof(DO_ReportItem.ChangedAt)}=?," +
                                $"{nameof(DO_ReportItem.AnswerValue)}=?," +
                                "    ScoreUid = ? WHERE ReportItemUid=?";

                    // Positional ? parameters are bound in order; a null answer or score is
                    // written as an empty string here, while the insert above stores them as they
                    // are.
                    await GlobalKeys.ReportsDatabase.ExecuteAsync(sql, DateTime.UtcNow, Answer ?? string.Empty,
                        ScoreUid ?? string.Empty, ReportItemUid).ConfigureAwait(false);
                }
            }
            else
            {
                // Reached only for non-numeric text; nothing is written to the database.
                IsAnswered = false;
                Answer = string.Empty;
            }
        }
	}
}
