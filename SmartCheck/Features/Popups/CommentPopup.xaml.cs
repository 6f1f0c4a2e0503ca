/*
 * Shows a modal popup for viewing or editing a comment and returns the result to an awaiting
 * caller. GetCommentaries pushes the page, then awaits a completion source that SaveComment fills
 * with the editor text, or ClosePopup fills with the original comment on back or background tap.
 */
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace SmartCheck.Features.Popups
{
    public partial class CommentPopup : PopupPage
    {
        public string PreviousComment { get; set; }

        private TaskCompletionSource<string> taskCompletionSource;

        public static async Task<string> GetCommentaries(string previousComment, bool enabled)
        {
            CommentPopup CommentPopupControl = new CommentPopup(previousComment, enabled);

            await PopupNavigation.Instance.PushAsync(CommentPopupControl);

            return await CommentPopupControl.GetComentaryValue();
        }

        public CommentPopup(string previousComment, bool enabled)
        {
            BindingContext = this;
            // When enabled is false, CanExecute returns false, so a bound save control is disabled
            // and the command cannot run SaveComment.
            SaveCommand = new Command(SaveComment, () => enabled);
            InitializeComponent();
            editorComment.Text = previousComment;
            editorComment.IsEnabled = enabled;
            PreviousComment = previousComment;
        }

        private async Task<string> GetComentaryValue()
        {
            taskCompletionSource = new TaskCompletionSource<string>();

            return await taskCompletionSource.Task;
        }

        private async void ClosePopup()
        {
            // Dismissing without saving yields the comment passed in, so the caller sees it
            // unchanged.
            taskCompletionSource?.TrySetResult(PreviousComment);
            taskCompletionSource = null;
            await PopupNavigation.Instance.PopAsync();
        }


        protected override bool OnBackButtonPressed()
        {
            ClosePopup();
            // Returning true suppresses the default back handling, since ClosePopup already pops
            // the page.
            return true;
        }

        // Invoked when background is clicked
        protected override bool OnBackgroundClicked()
        {
            ClosePopup();
            return true;
        }

        public Command SaveCommand { get; set; }

        private async void SaveComment()
        {
            taskCompletionSource?.TrySetResult(editorComment.Text);
            await PopupNavigation.Instance.PopAsync();
        }

    }
}
