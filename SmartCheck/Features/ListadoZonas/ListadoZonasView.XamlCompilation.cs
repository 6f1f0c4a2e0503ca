using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SmartCheck.Base;

namespace SmartCheck.Features.ListadoZonas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListadoZonasView : BaseContentPage<ListadoZonasViewModel>
    {
    }
}
