/*
 * Partial content view whose constructor only loads its XAML-defined layout.
 */
using Xamarin.Forms;

namespace SmartCheck.Controls.ItemTypesChecklist
{
	public partial class TypeNumeric : ContentView
	{
		public TypeNumeric()
		{
			InitializeComponent();
		}
	}
}
