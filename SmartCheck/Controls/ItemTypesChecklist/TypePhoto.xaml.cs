/*
 * Content view whose constructor only builds the layout declared in its XAML markup.
 */
using FFImageLoading.Forms;
using SmartCheck.Models.VDOs;
using Xamarin.Forms;

namespace SmartCheck.Controls.ItemTypesChecklist
{
    public partial class TypePhoto : ContentView
    {
        public TypePhoto()
        {
            // Must run first, or named XAML elements stay null.
            InitializeComponent();
        }
    }
}
