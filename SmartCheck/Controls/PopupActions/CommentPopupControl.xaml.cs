/*
 * Hands the text typed into the popup's editor back to a waiting caller. GetComentaryValue creates
 * a fresh pending task, and SaveCommand, bound in XAML against the view itself, completes it and
 * clears it. Saving while nobody waits does nothing.
 */
using SmartCheck.Helpers.Extensions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls.PopupActions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentPopupControl : ContentView
    {
        private Command _SaveCommand;
        public Command SaveCommand
        {
            get => _SaveCommand;
            set
            {
                _SaveCommand = value;
                OnPropertyChanged(nameof(SaveCommand));
            }
        }

        TaskCompletionSource<string> taskCompletionSource;

        public CommentPopupControl()
        {
            // XAML bindings such as SaveCommand resolve against this control.
            BindingContext = this;
            InitializeComponent();

            SaveCommand = new Command(SaveComment);
            
        }
       

        async Task<string> GetComentaryValue()
        {
            taskCompletionSource = new TaskCompletionSource<string>();
            return await taskCompletionSource.Task;
        }

        async void SaveComment()
        {
            // A null editor text is returned as an empty string.
            taskCompletionSource?.TrySetResult(editor.Text ?? "");
            taskCompletionSource = null;
        }
    }
}
