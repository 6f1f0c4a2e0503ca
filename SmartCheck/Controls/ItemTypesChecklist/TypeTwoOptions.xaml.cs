/*
 * Code-behind for a Xamarin.Forms view whose layout comes from its XAML.
 */
using Xamarin.Forms;

namespace SmartCheck.Controls.ItemTypesChecklist
{
    public partial class TypeTwoOptions : ContentView
    {
        public TypeTwoOptions()
        {
            // Builds the XAML-declared elements; named children are null before this runs.
            InitializeComponent();
        }
    }
}
