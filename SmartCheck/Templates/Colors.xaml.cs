/*
 * Code-behind for a compiled XAML resource dictionary; InitializeComponent loads the entries
 * declared in its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Colors : ResourceDictionary
    {
        public Colors()
        {
            InitializeComponent();
        }
    }
}
