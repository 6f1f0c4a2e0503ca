/*
 * Resource dictionary whose entries come from its paired XAML markup, loaded at construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Templates
{
    [XamlFilePath("Templates/Styles.xaml")]
    public partial class Styles : ResourceDictionary
    {
        public Styles()
        {
            // Loads the XAML entries; without this call the dictionary holds none of them.
            InitializeComponent();
        }
    }
}
