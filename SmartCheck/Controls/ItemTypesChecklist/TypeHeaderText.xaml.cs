/*
 * Reusable content view whose layout comes entirely from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SmartCheck.Services.Animations;
using Rg.Plugins.Popup.Services;

namespace SmartCheck.Controls.ItemTypesChecklist
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TypeHeaderText : ContentView
    {
        public TypeHeaderText()
        {
            // Builds the elements declared in the XAML.
            InitializeComponent();
        }
    }
}
