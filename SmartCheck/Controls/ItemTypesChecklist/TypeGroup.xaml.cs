/*
 * Xamarin.Forms content view holding no logic beyond loading its layout from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls.ItemTypesChecklist
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TypeGroup : ContentView
    {
        public TypeGroup()
        {
            InitializeComponent();
        }
    }
}
