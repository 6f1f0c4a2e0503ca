/*
 * Code-behind for a Xamarin.Forms content view whose XAML is compiled at build time.
 */
using SmartCheck.Behaviors;
using SmartCheck.Services.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls.ItemTypesChecklist
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TypeHeaderNumeric : ContentView
    {
        public TypeHeaderNumeric()
        {
            // Builds the child elements declared in the XAML; without this call the view stays
            // empty.
            InitializeComponent();
        }
    }
}
