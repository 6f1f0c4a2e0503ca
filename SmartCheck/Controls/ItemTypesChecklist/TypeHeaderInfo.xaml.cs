/*
 * A content view whose visual tree comes entirely from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls.ItemTypesChecklist
{
    public partial class TypeHeaderInfo : Xamarin.Forms.ContentView
    {
        public TypeHeaderInfo ()
        {
            // Loads the XAML-declared children; named elements stay unset until this runs.
            InitializeComponent ();
        }
    }
}
