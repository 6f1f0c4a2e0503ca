/*
 * Closing row of a checklist. It answers nothing and saves nothing, and its command hands control
 * to a callback supplied by whoever creates it.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SmartCheck.Models.VDOs
{
    public class VDO_ChecklistEnd : VDO_ChecklistItem
    {
        public delegate Task EndChecklistMethod();
        private EndChecklistMethod endChecklistMethod;
        public Command EndChecklistCommand { get; set; }

        /// <summary>
        /// Marks the row visible and sets it as neither a question to answer nor conditional.
        /// </summary>
        public VDO_ChecklistEnd(EndChecklistMethod endChecklist)
        {
            endChecklistMethod = endChecklist;
            EndChecklistCommand = new Command(EndChecklist);

            this.IsQuestionToAnswer = false;
            this.IsVisible = true;
            this.IsConditional = false;
        }

        /// <summary>
        /// The returned Task is not awaited, so the command completes as soon as the callback has
        /// started.
        /// </summary>
        private void EndChecklist(object obj)
        {
            endChecklistMethod.Invoke();
        }
        #region Métodos públicos
        /// <summary>
        /// Both save overrides do nothing, because the end row has no answer or comment to persist.
        /// </summary>
        public override Task SaveCommentBD()
        {
            return Task.CompletedTask;
        }

        public override Task SaveData()
        {
            return Task.CompletedTask;
        }
        #endregion
    }
}
