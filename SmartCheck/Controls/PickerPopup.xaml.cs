/*
 * Shows a list of VDO_ItemSelectorData in a popup and lets a caller await the choice.
 * ShowPickerList builds the page and awaits _GetAnswer, which pushes the page and waits on
 * OptionSource. ClosePopup completes that source with the current selectedItem field and then pops
 * the page. Picking a row completes it with that row, while cancel, back and background taps
 * complete it with null.
 */
using SmartCheck.Models.VDOs;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using SmartCheck.Services.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class PickerPopup
    {
        private TaskCompletionSource<VDO_ItemSelectorData> OptionSource;

        private VDO_ItemSelectorData selectedItem;

        public VDO_ItemSelectorData SelectedItem {
            get { return selectedItem; }
            set {
                selectedItem = value;
                // OnItemSelected runs synchronously up to ClosePopup's TrySetResult, so the task
                // gets the picked item before the next line clears it. Clearing re-enters this
                // setter with null, which skips this branch.
                if (SelectedItem != null) {
                    OnItemSelected(value.QuestionOptionName);
                    SelectedItem = null ;
                }
                OnPropertyChanged();
            }
        } 
        
        public static async Task<VDO_ItemSelectorData> ShowPickerList(List<VDO_ItemSelectorData> itemsPicker)
        {
            PickerPopup page = new PickerPopup(itemsPicker);
            return await page._GetAnswer();
        }

        public PickerPopup(List<VDO_ItemSelectorData> itemsPicker)
        {
            InitializeComponent();
            BindingContext = this;
            OptionSource = new System.Threading.Tasks.TaskCompletionSource<VDO_ItemSelectorData>();
            listItems.ItemsSource = itemsPicker;
        }

        private async Task<VDO_ItemSelectorData> _GetAnswer()
        {
            OptionSource = new TaskCompletionSource<VDO_ItemSelectorData>();
            await PopupNavigation.Instance.PushAsync(this);
            return await OptionSource.Task;
        }

        private async void OnItemSelected(string selectedItem)
        {
            listItems.SelectedItem = null;
            ClosePopup();
        }
        
        

        private async void ClosePopup()
        {
            // Only the first close sets the answer, because TrySetResult leaves an already
            // completed task unchanged.
            OptionSource?.TrySetResult(selectedItem);
            await PopupNavigation.Instance.PopAsync();
        }

        private async void CancelTapped(object obj, System.EventArgs args)
        {
            await AnimationsClick.AnimFade((View)obj);
            ClosePopup();
        }

        protected override bool OnBackButtonPressed()
        {
            ClosePopup();
            // Returning true marks the back press as handled once ClosePopup has run.
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            ClosePopup();
            return false;
        }
    }
}
