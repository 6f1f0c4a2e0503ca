/*
 * Three-button form of the two-button option question. It adds a third option and its color, and
 * extends the button coloring and the score lookup to cover it. Selection handling and saving are
 * inherited unchanged.
 */
using Xamarin.Forms;
using SmartCheck.Helpers;
namespace SmartCheck.Models.VDOs
{
    public class VDO_ChecklistItemOptionsThreeButtons : VDO_ChecklistItemOptionsTwoButtons
    {
        private Color option3Color;
        public VDO_ItemSelectorData Option3 { get; set; }
        public Color Option3Color
        {
            get => option3Color;
            set
            {
                option3Color = value;
                OnPropertyChanged(nameof(Option3Color));
            }
        }
        public VDO_ChecklistItemOptionsThreeButtons()
        {
            IsQuestionToAnswer = true;
        }

        /// <summary>
        /// Resets the third button first; the base then resets the other two, saves, and calls its
        /// own base.
        /// </summary>
        public override void ClearAnswer()
        {
            Option3Color = Color.White;
            base.ClearAnswer();
        }

        /// <summary>
        /// Colors the chosen button from its score through ColorScoreTools and turns the others
        /// white. Option1 is checked first, so duplicate ids go to the earliest option, and an
        /// answer that matches none leaves every color unchanged.
        /// </summary>
        public override void CheckScore()
        {
            if (AnswerOption == Option1.QuestionOptionUid)
            {
                Option1Color = ColorScoreTools.GetColorFromScoreUid(Option1.ScoreUid);
                Option3Color = Color.White;
                Option2Color = Color.White;
            }
            else if (AnswerOption == Option2.QuestionOptionUid)
            {
                Option1Color = Color.White;
                Option2Color = ColorScoreTools.GetColorFromScoreUid(Option2.ScoreUid);
                Option3Color = Color.White;
            }
            else if (AnswerOption == Option3.QuestionOptionUid)
            {
                Option1Color = Color.White;
                Option2Color = Color.White;
                Option3Color = ColorScoreTools.GetColorFromScoreUid(Option3.ScoreUid);
            }
        }

        /// <summary>
        /// Called by the inherited SaveData, so an answer on the third button is stored with
        /// Option3.ScoreUid; an empty or unknown answer yields null.
        /// </summary>
        public override string AnswerCheckScore()
        {
            if (AnswerOption == Option1.QuestionOptionUid)
                return Option1.ScoreUid;
            
            if (AnswerOption == Option2.QuestionOptionUid)
                return Option2.ScoreUid;
                
            if (AnswerOption == Option3.QuestionOptionUid)
                return Option3.ScoreUid;

            return null;
        }
    }
}
