// TEMPORARY (actions branch): stands in for the shell developer's ShellTitleView and EmptyCollectionView until branch `shell` is merged; removed then.
using Xamarin.Forms;
namespace SmartCheck.Controls
{
    public class ShellTitleView : ContentView
    {
        public static readonly BindableProperty TitleTextProperty = BindableProperty.Create("TitleText", typeof(string), typeof(ShellTitleView));
        public string TitleText { get => (string)GetValue(TitleTextProperty); set => SetValue(TitleTextProperty, value); }
        public void Appearing(bool b = false) { }
        public void Disappearing(bool b = false) { }
    }
    public class EmptyCollectionView : ContentView
    {
        public static readonly BindableProperty MessageEmptyProperty = BindableProperty.Create("MessageEmpty", typeof(string), typeof(EmptyCollectionView));
        public string MessageEmpty { get => (string)GetValue(MessageEmptyProperty); set => SetValue(MessageEmptyProperty, value); }
    }
}
