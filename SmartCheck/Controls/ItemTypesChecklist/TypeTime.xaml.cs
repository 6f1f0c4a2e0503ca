/*
 * Xamarin.Forms view whose content comes entirely from its XAML markup.
 */
using Xamarin.Forms;

namespace SmartCheck.Controls.ItemTypesChecklist
{
    public partial class TypeTime : ContentView
    {
        public TypeTime()
        {
            // Builds the XAML-declared children; skipping it leaves the view empty.
            InitializeComponent();
        }
    }
}
