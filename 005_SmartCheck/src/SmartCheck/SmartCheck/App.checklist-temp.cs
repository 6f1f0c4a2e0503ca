/* TEMP (checklist branch) until the head and shell branches bring App.xaml.cs and InfoUserPopup */
namespace SmartCheck { public partial class App : Xamarin.Forms.Application { } }
namespace SmartCheck.Features.Popups { public class InfoUserPopup : Rg.Plugins.Popup.Pages.PopupPage { } }
