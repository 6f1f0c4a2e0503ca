/*
 * Shows a message for an empty collection. The bindable MessageEmpty value is pushed into the
 * TextEmptyInfo label from the view's markup whenever it changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class EmptyCollectionView : ContentView
    {
        public static readonly BindableProperty MessageEmptyProperty =
          BindableProperty.Create(
               propertyName: nameof(MessageEmpty),
               returnType: typeof(string),
               declaringType: typeof(EmptyCollectionView),
               defaultValue: null,
               defaultBindingMode: BindingMode.TwoWay,
               propertyChanged: OnMessageEmptyPropertyChanged);

        /// <summary>
        /// Runs after each value change to MessageEmpty. A null new value clears the label text.
        /// </summary>
        static void OnMessageEmptyPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (EmptyCollectionView)bindable;
            control.TextEmptyInfo.Text = newValue?.ToString();
        }

        public string MessageEmpty
        {
            get => (string)GetValue(MessageEmptyProperty);
            set => SetValue(MessageEmptyProperty, value);
        }

        public EmptyCollectionView()
        {
            InitializeComponent();
        }
    }
}
