/*
 * A XAML-backed content view for a checklist type header, whose constructor builds its layout from
 * compiled markup.
 */
using System.Net.Http;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using SmartCheck.Behaviors;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls.ItemTypesChecklist
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TypeHeaderTwoOptions : ContentView
    {
        public TypeHeaderTwoOptions()
        {
            // Named XAML elements exist only after this call, so any later constructor code that
            // uses them must come after it.
            InitializeComponent();
        }
    }
}
