using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SmartCheck.Helpers.Converters;
using SmartCheck.Services;
using SmartCheck.Views;
using AsyncAwaitBestPractices;
using SmartCheck.Services.Helpers;

namespace SmartCheck.Controls.ItemTypesChecklist
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TypeSignature : ContentView
    {
        public TypeSignature()
        {
            InitializeComponent();
        }
    }
}
