/*
 * Code-behind for a content view compiled from XAML at build time; its constructor only loads that
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SmartCheck.Controls;
using SmartCheck.Behaviors;
using SmartCheck.Services.Animations;
using SmartCheck.Helpers.Converters;
using FFImageLoading.Forms;
using SmartCheck.Controls.ItemTypesChecklist;

namespace SmartCheck.Controls.ItemTypesChecklist
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TypeHeaderPickerOptions : ContentView
    {
        public TypeHeaderPickerOptions()
        {
            // Builds the child elements declared in XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
