/*
 * Code-behind for a compiled XAML Xamarin.Forms view that just loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls.ItemTypesChecklist
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TypeDate : ContentView
    {
        public TypeDate()
        {
            // Builds the markup's elements; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
