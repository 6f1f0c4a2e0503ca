/*
 * Code-behind for a Xamarin.Forms content view whose layout comes entirely from its compiled XAML
 * markup.
 */
using SmartCheck.Models.VDOs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls.ItemTypesChecklist
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TypeHeaderThreeOptions : ContentView
    {
        public TypeHeaderThreeOptions()
        {
            // Builds the child elements from the XAML; named elements stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}
