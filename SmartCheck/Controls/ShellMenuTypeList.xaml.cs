/*
 * A compiled XAML content view for a menu entry of a list type, pairing a label with an image. Its
 * two bindable properties work like the text and image properties of ShellMenuItem, but it has no
 * size property. Each change callback copies its value into the named XAML elements LabelItem or
 * ImageItem.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShellMenuTypeList : ContentView
    {
        #region Bindable propierties

        public static readonly BindableProperty TextItemProperty = BindableProperty.Create(
            "TextItem",
            typeof(string),
            typeof(ShellMenuTypeList),
            string.Empty,
            propertyChanged: OnTextItemPropertyChanged);

        /// <summary>
        /// Maps a null text to an empty string so the label never receives null.
        /// </summary>
        static void OnTextItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var child = bindable as ShellMenuTypeList;
            child.LabelItem.Text = newValue?.ToString() ?? string.Empty;
        }

        public string TextItem
        {
            get { return (string)GetValue(TextItemProperty); }
            set { SetValue(TextItemProperty, value); }
        }
        #endregion

        #region Bindable source image propierties

        public static readonly BindableProperty SourceImageItemProperty = BindableProperty.Create(
            "SourceImageItem",
            typeof(string),
            typeof(ShellMenuTypeList),
            string.Empty,
            propertyChanged: OnSourceImageItemChanged);

        /// <summary>
        /// A null name sets Source to null; any other value is converted through the
        /// GetStreamForResource extension.
        /// </summary>
        static void OnSourceImageItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var child = bindable as ShellMenuTypeList;
            child.ImageItem.Source = newValue == null ? null : newValue.ToString().GetStreamForResource();
        }

        public string SourceImageItem
        {
            get { return (string)GetValue(SourceImageItemProperty); }
            set { SetValue(SourceImageItemProperty, value); }
        }
        #endregion

        public ShellMenuTypeList()
        {
            // Creates LabelItem and ImageItem from XAML, and the change callbacks depend on them.
            InitializeComponent();
        }
    }
}
