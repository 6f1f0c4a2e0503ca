using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SmartCheck.Services.Animations;
using SmartCheck.PopUp;
using Rg.Plugins.Popup.Services;
using SmartCheck.PopUp.ChecklistConfigurationPopUp;

namespace SmartCheck.Controls.ItemTypesChecklist
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TypeHeaderText : ContentView
    {
        public TypeHeaderText()
        {
            InitializeComponent();
        }
    }
}
