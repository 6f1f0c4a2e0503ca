/*
 * Extends the two-button options header with a third button, keeping one colour per button.
 * CheckScore paints only the selected option, using the colour ColorScoreTools derives from its
 * ScoreUid, and turns the other two white. AnswerCheckScore returns the selected option's
 * ScoreUid.
 */
using SmartCheck.Common;
using SmartCheck.Helpers;
using Xamarin.Forms;

namespace SmartCheck.Models.VDOs
{
    public class VDO_ChecklistHeaderItemOptionsThreeButtons : VDO_ChecklistHeaderItemOptionsTwoButtons{ 

        /// <summary>
        /// Un elemento de VDO_ItemSelectorData
        /// </summary>
        public VDO_ItemSelectorData Option3 { get; set; }

        public VDO_ChecklistHeaderItemOptionsThreeButtons()
        {
            IsQuestionToAnswer = true;
        }

        private Color option3Color;

        /// <summary>
        /// Color cuando seleccionamos Option3
        /// </summary>
        public Color Option3Color
        {
            get
            {
                return option3Color;
            }
            set
            {
                option3Color = value;
                OnPropertyChanged("Option3Color");
            }
        }

        public override void ClearAnswer()
        {
            // The third button's colour is reset here, before the base clear runs.
            Option3Color = Color.White;
            base.ClearAnswer();
        }

        public override void CheckScore()
        {
            // Options are compared against AnswerOption in the order 1, 2, 3. All three must be
            // set or the property access throws, and when nothing matches the colours are left
            // unchanged.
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
            }else if(AnswerOption == Option3.QuestionOptionUid)
            {
                Option1Color = Color.White;
                Option2Color = Color.White;
                Option3Color = ColorScoreTools.GetColorFromScoreUid(Option3.ScoreUid);
            }
        }

        /// <summary>
        /// Método que dependiendo de la respuesta seleccionada calcula un score para la respuesta seleccionada
        /// </summary>
        /// <returns>Un string con la clave del score</returns>
        public override string AnswerCheckScore()
        {            
            // If two options share a QuestionOptionUid, the earlier one wins.
            if(AnswerOption == Option1.QuestionOptionUid)
            {
                return Option1.ScoreUid;
            }
            else if(AnswerOption == Option2.QuestionOptionUid)
            {
                return Option2.ScoreUid;
            }
            else if(AnswerOption == Option3.QuestionOptionUid)
            {
                return Option3.ScoreUid;
            }
            // Null when AnswerOption matches none of the three options, for example after an empty
            // clear.
            return null;
        }
    }
}
