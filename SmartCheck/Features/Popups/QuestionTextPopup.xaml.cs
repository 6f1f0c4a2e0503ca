/*
 * Shows a popup with a question and an editable answer, then hands the typed text back to a
 * waiting caller. The static entry pushes the popup and then waits on a completion source. The
 * save command completes that source with the editor text, while back-button and background taps
 * complete it with null. Either way, the popup is then popped.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Features.Popups
{
    public partial class QuestionTextPopup : PopupPage
    {
        /// <summary>
        /// Created only when the caller starts waiting. TrySetResult lets just the first save or
        /// close set the result.
        /// </summary>
        TaskCompletionSource<string> taskCompletionSource;

        public string CurrentAnswer { get; set; }

        /// <summary>
        /// Returns the editor text on save, or null when the popup is dismissed by the back button
        /// or a background tap.
        /// </summary>
        public static async Task<string> GetAnswerTextQuestion(
            string questionText, string previousComment, bool enabled)
        {
            QuestionTextPopup CommentPopupControl = 
                new QuestionTextPopup(questionText, 
                previousComment, enabled);
            await PopupNavigation.Instance.PushAsync(CommentPopupControl);
            return await CommentPopupControl.GetComentaryValue();
        }

        public QuestionTextPopup(string questionText, 
            string answer, bool enabled)
        {
            // Context and command are set before InitializeComponent so XAML bindings find
            // SaveCommand already assigned.
            BindingContext = this;
            SaveCommand = new Command(SaveComment);
            InitializeComponent();

            questionTitleText.Text = questionText;
            editorAnswerText.Text = answer;
            editorAnswerText.IsEnabled = enabled;
            CurrentAnswer = answer;
        }

        public Command SaveCommand { get; set; }


        async void SaveComment()
        {
            taskCompletionSource?.TrySetResult(editorAnswerText.Text);
            await PopupNavigation.Instance.PopAsync();
        }

        async Task<string> GetComentaryValue()
        {
            taskCompletionSource = new TaskCompletionSource<string>();
            return await taskCompletionSource.Task;
        }

        async void ClosePopup()
        {
            taskCompletionSource?.TrySetResult(null);
            // Clearing it makes any later save skip completion.
            taskCompletionSource = null;
            await PopupNavigation.Instance.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            ClosePopup();
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            ClosePopup();
            //Return false if you don't want to close this popup page when a background of the popup page is clicked
            return false;
        }
    }
}
