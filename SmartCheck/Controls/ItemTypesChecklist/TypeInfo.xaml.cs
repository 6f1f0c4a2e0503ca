/*
 * Code-behind for a content view whose layout is defined entirely in its XAML, which is compiled
 * ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SmartCheck.Behaviors;
using SmartCheck.Services.Animations;
using SmartCheck.Helpers.Converters;
using FFImageLoading.Forms;

namespace SmartCheck.Controls.ItemTypesChecklist
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TypeInfo : ContentView
    {
        public TypeInfo()
        {
            // Builds the child elements declared in the XAML; without this call the view would
            // show nothing.
            InitializeComponent();
        }
    }
}
