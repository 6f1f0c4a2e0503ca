/*
 * A compiled XAML content view for one menu entry that shows a label and an image. Three bindable
 * properties each have a static change callback that pushes the new value into the named XAML
 * elements LabelItem and ImageItem. The callbacks run only when a value changes, so the declared
 * defaults are never pushed into those elements by this code. The image name goes through the
 * GetStreamForResource string extension, and one size value sets both image dimensions.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShellMenuItem : ContentView
    {        
        public static readonly BindableProperty TextItemProperty = BindableProperty.Create(
           propertyName: nameof(TextItem),
           returnType: typeof(string),
           declaringType:typeof(ShellMenuItem),
           defaultValue:string.Empty,
           propertyChanged:OnTextItemPropertyChanged);

        /// <summary>
        /// Runs after TextItem changes; a null value is shown as an empty string rather than passed
        /// through.
        /// </summary>
        static void OnTextItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var child = bindable as ShellMenuItem;
            child.LabelItem.Text = newValue?.ToString() ?? string.Empty;
        }

        public string TextItem
        {
            get { return (string)GetValue(TextItemProperty); }
            set { SetValue(TextItemProperty, value); }
        }

        #region SourceImageItem

        public static readonly BindableProperty SourceImageItemProperty = BindableProperty.Create(
          propertyName: nameof(SourceImageItem),
          returnType: typeof(string),
          declaringType: typeof(ShellMenuItem),
          defaultValue: string.Empty,
          propertyChanged: OnSourceImageItemChanged);

        /// <summary>
        /// The null-conditional chain leaves Source null when the new value is null, which clears
        /// the image instead of calling the extension.
        /// </summary>
        static void OnSourceImageItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var component = bindable as ShellMenuItem;
            component.ImageItem.Source = newValue?.ToString()?.GetStreamForResource();
        }

        public string SourceImageItem
        {
            get { return (string)GetValue(SourceImageItemProperty); }
            set { SetValue(SourceImageItemProperty, value); }
        }
        #endregion



        #region SourceImageSize

        /// <summary>
        /// This is the edge length of a square icon, and it defaults to 30.
        /// </summary>
        public static readonly BindableProperty SourceImageSizeProperty = BindableProperty.Create(
          propertyName: nameof(SourceImageSize),
          returnType: typeof(double),
          declaringType: typeof(ShellMenuItem),
          defaultValue: 30d,
          propertyChanged: OnSourceImageSizeChanged);

        /// <summary>
        /// For example, setting SourceImageSize to 24 sets both WidthRequest and HeightRequest to
        /// 24.
        /// </summary>
        static void OnSourceImageSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var component = bindable as ShellMenuItem;
            var size = (double)newValue;
            component.ImageItem.WidthRequest = size;
            component.ImageItem.HeightRequest = size;
        }

        public double SourceImageSize
        {
            get { return (double)GetValue(SourceImageSizeProperty); }
            set { SetValue(SourceImageSizeProperty, value); }
        }
        #endregion

        public ShellMenuItem()
        {
            // Builds the XAML tree that creates LabelItem and ImageItem, which every change
            // callback writes to.
            InitializeComponent();
        }
    }
}
