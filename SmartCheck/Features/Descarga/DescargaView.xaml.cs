/*
 * Code-behind for a page built on BaseContentPage with DescargaViewModel as its type argument.
 */
namespace SmartCheck.Features.Descarga
{
    using SmartCheck.Base;
    
    
    public partial class DescargaView : BaseContentPage<DescargaViewModel>
    {
        
        public DescargaView()
        {
            // Loads the paired XAML markup, so its named controls exist only after this call.
            InitializeComponent();
        }
    }
}
