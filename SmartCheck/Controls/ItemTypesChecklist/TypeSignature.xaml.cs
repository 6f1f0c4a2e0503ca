/*
 * Defines a XAML-compiled content view whose code only loads its markup-declared layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SmartCheck.Helpers.Converters;
using SmartCheck.Services;
using AsyncAwaitBestPractices;

namespace SmartCheck.Controls.ItemTypesChecklist
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TypeSignature : ContentView
    {
        public TypeSignature()
        {
            // Builds the children declared in the XAML; without this call the view shows nothing.
            InitializeComponent();
        }
    }
}
