/*
 * A Xamarin.Forms view whose layout comes entirely from its XAML.
 */
using Xamarin.Forms;

namespace SmartCheck.Controls.ItemTypesChecklist
{
    public partial class TypeHeaderDate : ContentView
    {
        public TypeHeaderDate()
        {
            // Builds the XAML-defined children; named elements are null before this.
            InitializeComponent();
        }
    }
}
