/*
 * Xamarin.Forms content view whose layout comes from its paired XAML markup.
 */
using Xamarin.Forms;

namespace SmartCheck.Controls.ItemTypesChecklist
{
    public partial class TypePickerOptions : ContentView 
    {
        public TypePickerOptions()
        {
            // Loads the XAML-defined children, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
