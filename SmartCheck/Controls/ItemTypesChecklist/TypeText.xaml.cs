/*
 * Code-behind for a content view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls.ItemTypesChecklist
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TypeText : ContentView
    {
        public TypeText()
        {
            // Builds the XAML-defined children; without this call the view shows nothing.
            InitializeComponent();
        }
    }
}
