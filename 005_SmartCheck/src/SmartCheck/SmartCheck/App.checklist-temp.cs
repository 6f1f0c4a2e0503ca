/* TEMP (checklist branch) until the head branch brings App.xaml.cs */
namespace SmartCheck { public partial class App : Xamarin.Forms.Application { } }
