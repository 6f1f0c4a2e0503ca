/*
 * A filter text box built from an inner entry inside a frame, whose text, placeholder, font size
 * and padding are driven by bindable properties. Typed text is committed to the two-way TextFilter
 * only when the entry loses focus, and the close tap resets it to empty; both paths then raise
 * TextFilterCompleted. Dispose detaches the focus handler added by the constructor.
 */
using FFImageLoading.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BoxFilterText : ContentView, IDisposable
	{

		/// <summary>
		/// Raised after focus loss and after the close tap; by then TextFilter already holds the
		/// committed value, so handlers can read it directly.
		/// </summary>
		public event EventHandler TextFilterCompleted;

		public static readonly BindableProperty TextFilterProperty =
			BindableProperty.Create("TextFilter", typeof(string), typeof(BoxFilterText), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnTextFilterPropertyChanged);
		private static void OnTextFilterPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var TextFilterControl = (BoxFilterText)bindable;
			// Pushes each new filter value into the entry, so a null value shows as empty text.
			TextFilterControl.EntryTextFilter.Text = newValue?.ToString();
		}
		public string TextFilter
		{
			get
			{
				return (string)GetValue(TextFilterProperty);
			}
			set
			{
				SetValue(TextFilterProperty, value);
			}
		}
		public static readonly BindableProperty PlaceholderFilterProperty =
			BindableProperty.Create("PlaceholderFilter", typeof(string), typeof(BoxFilterText), defaultValue: null, propertyChanged: OnPlaceholderFilterPropertyChanged);
		private static void OnPlaceholderFilterPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var TextFilterControl = (BoxFilterText)bindable;
			// The placeholder is forwarded the same way as the filter text, with null clearing it.
			TextFilterControl.EntryTextFilter.Placeholder = newValue?.ToString();
		}
		public string PlaceholderFilter
		{
			get
			{
				return (string)GetValue(PlaceholderFilterProperty);
			}
			set
			{
				SetValue(PlaceholderFilterProperty, value);
			}
		}

		public static readonly BindableProperty TextFontSizeProperty =
					BindableProperty.Create("TextFontSize", typeof(int), typeof(BoxFilterText), defaultValue: 0, propertyChanged: OnTextFontSizePropertyChanged);
		private static void OnTextFontSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var TextFilterControl = (BoxFilterText)bindable;
			// The unboxing cast depends on the property being declared as int, so only whole font
			// sizes reach the entry.
			TextFilterControl.EntryTextFilter.FontSize = (int)newValue;
		}
		public int TextFontSize
		{
			get
			{
				return (int)GetValue(TextFontSizeProperty);
			}
			set
			{
				SetValue(TextFontSizeProperty, value);
			}
		}
		public static readonly BindableProperty ContentPaddingProperty =
				BindableProperty.Create("ContentPadding", typeof(Thickness), typeof(BoxFilterText), defaultValue: new Thickness(), propertyChanged: OnContentPaddingPropertyChanged);
		private static void OnContentPaddingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var TextFilterControl = (BoxFilterText)bindable;
			// Padding is applied to the surrounding frame, not to the entry itself.
			TextFilterControl.ContentFrame.Padding = (Thickness)newValue;
		}
		public Thickness ContentPadding
		{
			get
			{
				return (Thickness)GetValue(ContentPaddingProperty);
			}
			set
			{
				SetValue(ContentPaddingProperty, value);
			}
		}

        public BoxFilterText ()
		{
			// EntryTextFilter exists only after InitializeComponent runs, so the subscription
			// below must come after it.
			InitializeComponent ();

			EntryTextFilter.Unfocused += OnUnfocusedEntry;
		}
		void OnUnfocusedEntry(object sender, FocusEventArgs e)
		{
			// Commits the typed text; through the two-way binding it reaches the bound source
			// before the event fires.
			TextFilter = EntryTextFilter.Text;
			TextFilterCompleted?.Invoke(this, e);
		}

		/// <summary>
		/// Both parameters default to null so this can also be called directly, in which case
		/// handlers receive null event args.
		/// </summary>
		void Close_Tapped(object sender = null, EventArgs e = null)
		{
			TextFilter = string.Empty;
			TextFilterCompleted?.Invoke(this, e);
		}
		public void Dispose()
        {
			// After this, focus loss no longer commits text or raises TextFilterCompleted.
			EntryTextFilter.Unfocused -= OnUnfocusedEntry;
		}
	}
}
