/*
 * Numeric checklist question scored against two ranges. RangeMin and RangeMax are hard bounds that
 * reject an answer outright, while RangeTrueMin and RangeTrueMax choose between TrueScoreUid and
 * FalseScoreUid and between the green and red indicator. Input comes from the entry through
 * OnEntryEndEdit or from a numeric QR scan through ReadQR, and both paths run CheckScore before
 * SaveData. CheckScore may show an alert and clear Answer, which SaveData then stores as an
 * unanswered item. A bound that is empty or not a number is ignored, so each end of either range
 * is optional.
 */
using System;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using SmartCheck.Common;
using SmartCheck.Helpers;
using SmartCheck.Localization;
using SmartCheck.Models.DOs;
using SmartCheck.Services.QR_Reader;
using Xamarin.Forms;
using static SmartCheck.Services.QR_Reader.QR_Reader;
using static SmartCheck.Services.QR_Reader.QR_Reader.QRResultRead;
using static SmartCheck.Services.QR_Reader.QR_Reader.QRTypesToRead;

namespace SmartCheck.Models.VDOs
{
	public class VDO_ChecklistItemNumericRange : VDO_ChecklistItem, IScoreValidator
	{
		private string answer;
		private Color rangeIndicator;

		public VDO_ChecklistItemNumericRange()
		{
			IsQuestionToAnswer = true;
			EntryEndEdit = new AsyncCommand(OnEntryEndEdit);
		}
		
        public IAsyncCommand EntryEndEdit { get; set; }
        public string RangeMin { get; set; }
		public string RangeMax { get; set; }
        public string RangeTrueMin { get; set; }
        public string RangeTrueMax { get; set; }
        public string ScoreUid { get; set; }
        public string TrueScoreUid { get; set; }
        public string FalseScoreUid { get; set; }
        public string Range { get; set; }

        public string Answer
		{
			get => answer;
			set
			{
				SetProperty(ref answer, value);
				// Fires on every set, including the null that CheckScore assigns to an answer
				// outside the hard bounds.
				OnAnswered?.Invoke(TemplateItemUid, value);
			}
		}
		
		public Color RangeIndicator
		{
			get => rangeIndicator;
			set => SetProperty(ref rangeIndicator, value);
		}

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
			// shared busy flag; the flag is held for this scan and reset after every outcome.
			if (!QR_Reader.IsScanningQR() && !Shared.Instance.IsBusyFromReportActions)
			{
				Shared.Instance.IsBusyFromReportActions = true;
				var (result, qrCode) = await QR_Reader.ReadQR(QRTypesToRead.Numeric);
				if (result == Correct && !string.IsNullOrEmpty(qrCode))
				{
					Answer = qrCode;
					// Scores and saves directly rather than through OnEntryEndEdit; if the scanned
					// text does not parse, CheckScore returns early and the passing score is
					// saved.
					CheckScore();
					await SaveData().ConfigureAwait(false);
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
				Shared.Instance.IsBusyFromReportActions = false;
			}
		}
        
        public Task OnEntryEndEdit()
        {
            // Parses with the default styles and the current culture; an empty answer passes, so
            // clearing the field is scored and saved as unanswered.
            if (string.IsNullOrEmpty(Answer) || float.TryParse(Answer, out var _))
            {
                CheckScore();
                return SaveData();
			}
            // Rejected text is cleared without scoring or saving, so the stored row keeps its
            // previous answer.
            Answer = string.Empty;
            return Task.CompletedTask;
        }

		public virtual void CheckScore()
		{
            // Starts green with TrueScoreUid; an empty answer, an unparseable one or one rejected
            // by the hard bounds returns in this state.
            RangeIndicator = Color.Green;
			
			ScoreUid = TrueScoreUid;
			if (string.IsNullOrWhiteSpace(Answer))
				return;

            if (!string.IsNullOrEmpty(RangeMin))
            {   //si el rango minimo es 0 y viene con .00 atenuar a solo cero
				// Written back to the property, so the rewritten bound is kept for later checks
				// and for the alert text.
				if (RangeMin.Equals(".00")) RangeMin = "0";
            }

            if (!string.IsNullOrEmpty(RangeMax))
            {   //si el rango máximo es 0 y viene con .00 atenuar a solo cero
				if (RangeMax.Equals(".00")) RangeMax = "0";
            }

			// Commas become dots before parsing with GlobalKeys.NumericStyles and
			// GlobalKeys.EnUsCulture.
			if (!float.TryParse(!string.IsNullOrEmpty(Answer) ? Answer.Replace(",", ".") : "", GlobalKeys.NumericStyles,
				GlobalKeys.EnUsCulture, out var answerValue)) 
            {
				return;
            }

			// Each bound is parsed on its own; a failed parse marks that end as absent rather than
			// as an error.
			var isMinimunValidType = float.TryParse(RangeMin, GlobalKeys.NumericStyles, GlobalKeys.EnUsCulture, out var minimunValue);
			var isMaximunValidType = float.TryParse(RangeMax, GlobalKeys.NumericStyles, GlobalKeys.EnUsCulture, out var maximunValue);

			var isTrueMinimunValidTrye = float.TryParse(RangeTrueMin, GlobalKeys.NumericStyles, GlobalKeys.EnUsCulture, out var trueMinimunValue);
            var isTrueMaximunValidTrye = float.TryParse(RangeTrueMax, GlobalKeys.NumericStyles, GlobalKeys.EnUsCulture, out var trueMaximunValue);

            // Example: with hard bounds 0 and 100, an answer of 150 shows an alert ending in [0 -
            // 100] and clears the answer; 0 and 100 themselves are accepted.
            if (isMinimunValidType && isMaximunValidType)
            {
                if (answerValue < minimunValue || answerValue > maximunValue)
                {
                    // The alert is not awaited, so the method clears the answer and returns while
                    // the alert is still on screen.
                    Application.Current.MainPage.DisplayAlert(
                        AppResources.ResourceManager.GetString("txt_Attention"),
                        AppResources.ResourceManager.GetString("txt_InvalidNumericRange") + $" [{RangeMin} - {RangeMax}]",
                        AppResources.ResourceManager.GetString("txt_Accept"));
                    // Setting null fires OnAnswered with null; OnEntryEndEdit then saves the item
                    // as unanswered, with no answer and TrueScoreUid still set.
                    Answer = null;
                    return;
                }
            }
            else if (isMinimunValidType && !isMaximunValidType)
            {
                // Only a lower hard bound: the alert shows the parsed number after ">", not the
                // raw RangeMin text.
                if (answerValue < minimunValue)
                {
                    Application.Current.MainPage.DisplayAlert(
                        AppResources.ResourceManager.GetString("txt_Attention"),
                        AppResources.ResourceManager.GetString("txt_InvalidNumericRange") + $" > {minimunValue}",
                        AppResources.ResourceManager.GetString("txt_Accept"));
                    Answer = null;
                    return;
                }
            }
            else if (isMaximunValidType && !isMinimunValidType)
            {
                // Only an upper hard bound: anything above it is rejected the same way.
                if (answerValue > maximunValue)
                {
                    Application.Current.MainPage.DisplayAlert(
                        AppResources.ResourceManager.GetString("txt_Attention"),
                        AppResources.ResourceManager.GetString("txt_InvalidNumericRange") + $" < {maximunValue}",
                        AppResources.ResourceManager.GetString("txt_Accept"));
                    Answer = null;
                    return;
                }
            }

            // Example: a true range of 10 to 20 gives green and TrueScoreUid for 10, 15 or 20, and
            // red with FalseScoreUid for 9.9 or 20.1, so both ends are inclusive. With neither
            // true bound set, the green TrueScoreUid default stands.
            if (isTrueMinimunValidTrye && isTrueMaximunValidTrye)
            {
                // Dentro del rango
                if (answerValue >= trueMinimunValue && answerValue <= trueMaximunValue)
                {
                    RangeIndicator = Color.Green;
                    ScoreUid = TrueScoreUid;
                }
                else // Fuera del rango
                {
                    RangeIndicator = Color.Red;
                    ScoreUid = FalseScoreUid;
                }
            }
            else if (isTrueMinimunValidTrye && !isTrueMaximunValidTrye)
            {
                // si el valor a revizar es mayor o igual al mínimo
                if (answerValue >= trueMinimunValue)
                {
                    // Only a lower true bound: any answer at or above it passes.
                    RangeIndicator = Color.Green;
                    ScoreUid = TrueScoreUid;
                }
                else // en caso contrario
                {
                    RangeIndicator = Color.Red;
                    ScoreUid = FalseScoreUid;
                }
            }
            else if (isTrueMaximunValidTrye && !isTrueMinimunValidTrye)
		    {
                // Valor a revizar <= valor máximo
                if (answerValue <= trueMaximunValue)
                {
                    // Only an upper true bound: any answer at or below it passes.
                    RangeIndicator = Color.Green;
                    ScoreUid = TrueScoreUid;
                }
                else // Valor a revizar > valor máximo
                {
                    RangeIndicator = Color.Red;
                    ScoreUid = FalseScoreUid;
                }
            }
		}

        public override async Task SaveData()
        {
            // No parse check is done here; Answer is stored as it stands, and IsAnswered depends
            // only on whether it is empty.
            IsAnswered = !string.IsNullOrEmpty(Answer);
            if (ReportItemUid == null)
            {
                // The id is assigned before the insert is awaited, so later saves take the UPDATE
                // branch; temporalReportItemUID is reused when present.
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
                            $"{nameof(DO_ReportItem.AnswerValue)}=?, " +
                            "    ScoreUid = ? WHERE ReportItemUid=?";

                // Positional ? parameters are bound in order; a null answer, such as one cleared
                // by CheckScore, is written as an empty string.
                await GlobalKeys.ReportsDatabase.ExecuteAsync(sql, DateTime.UtcNow, Answer ?? string.Empty,
                    ScoreUid ?? string.Empty, ReportItemUid).ConfigureAwait(false);
            }
        }
    }
}
