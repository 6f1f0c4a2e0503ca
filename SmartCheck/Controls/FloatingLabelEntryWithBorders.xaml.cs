/*
 * Wraps an Entry named EntryField inside a bordered view named EntryBorder and copies the
 * control's bindable properties onto them. Placeholder, IsPassword and Keyboard are passed
 * straight to EntryField, while Text, IsDecimal and IsZeroByDefault decide which zero-like text
 * fills the field when it has no value. Several handlers repeat one border rule: red when Required
 * is true and the text is empty, otherwise AccentColor. The constructor makes the control
 * EntryField's binding context and hooks Focused, TextChanged and Unfocused so the border and
 * placeholder are refreshed on every edit and focus change. Decimal zeros get two fractional
 * digits and the decimal separator of the app's resource culture.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace SmartCheck.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FloatingLabelEntryWithBorders : ContentView
    {
        #region BindableProperties
        /// <summary>
        /// Two-way by default so edits can flow back to the bound source; when the value becomes
        /// null or empty, the handler below writes a zero default into EntryField.
        /// </summary>
        public static BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(FloatingLabelEntryWithBorders), null,
            propertyChanged: OnTextPropertyChanged, defaultBindingMode: BindingMode.TwoWay);
        /// <summary>
        /// On an empty value, decimal fields get the localized "0.00" form, numeric keyboards get
        /// "0", and a Text keyboard gets null so the field stays empty and shows its placeholder.
        /// Non-empty values leave EntryField untouched.
        /// </summary>
        static void OnTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (FloatingLabelEntryWithBorders)bindable;

            control.Background = null;

            if (string.IsNullOrEmpty((string)newValue))
            {
                // IsDecimal and Keyboard are read at the moment Text changes, so they must already
                // be set for the matching zero format to be chosen.
                if (control.IsDecimal)
                    control.EntryField.Text = control.ReturnDecimalLocalizedString( Decimal.Zero.ToString());
                else
                    control.EntryField.Text = control.Keyboard == Keyboard.Text ? null : "0";
            }
        }

        public static BindableProperty PlaceholderProperty = BindableProperty.Create("Placeholder", typeof(string), typeof(FloatingLabelEntryWithBorders), null,
            propertyChanged: (bindable, oldVal, newval) =>
            {
                ((FloatingLabelEntryWithBorders)bindable).EntryField.Placeholder = (string)newval;
            },
            defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(String), typeof(FloatingLabelEntryWithBorders), string.Empty,
            propertyChanged: (bindable, oldVal, newval) =>
            {
                var control = (FloatingLabelEntryWithBorders)bindable;
            },
            defaultBindingMode: BindingMode.OneWay);
        public static BindableProperty IsPasswordProperty = BindableProperty.Create("IsPassword", typeof(bool), typeof(FloatingLabelEntryWithBorders), false,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                var control = (FloatingLabelEntryWithBorders)bindable;
                control.EntryField.IsPassword = (bool)newVal;
            },
            defaultBindingMode: BindingMode.OneWay);

        public static BindableProperty KeyboardProperty = BindableProperty.Create("Keyboard", typeof(Keyboard), typeof(FloatingLabelEntryWithBorders), Keyboard.Default,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                var control = (FloatingLabelEntryWithBorders)bindable;
                control.EntryField.Keyboard = (Keyboard)newVal;
            },
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Changing Required recomputes the border at once, testing the bindable Text rather than
        /// EntryField.Text.
        /// </summary>
        public static BindableProperty RequiredProperty = BindableProperty.Create("Required", typeof(bool), typeof(FloatingLabelEntryWithBorders), null,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                var control = (FloatingLabelEntryWithBorders)bindable;
                control.EntryBorder.BorderColor = control.Required && string.IsNullOrEmpty(control.Text) ? Color.Red : control.AccentColor;
            },
            defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Uses the incoming color directly, because that is what the border should show whenever
        /// the field is not in the required-and-empty state.
        /// </summary>
        public static BindableProperty AccentColorProperty = BindableProperty.Create("AccentColor", typeof(Color), typeof(FloatingLabelEntryWithBorders), Color.Accent,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                var control = (FloatingLabelEntryWithBorders)bindable;
                control.EntryBorder.BorderColor = control.Required && string.IsNullOrEmpty(control.Text) ? Color.Red : (Color)newVal;
            },
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Has no change handler, so IsDecimal only matters when Text empties or IsZeroByDefault
        /// switches on.
        /// </summary>
        public static BindableProperty IsDecimalProperty = BindableProperty.Create("IsDecimal", typeof(bool), typeof(FloatingLabelEntryWithBorders), false,
            propertyChanged: null,
            defaultBindingMode: BindingMode.OneWay);

        public static BindableProperty IsZeroByDefaultProperty = BindableProperty.Create("IsZeroByDefault", typeof(bool), typeof(FloatingLabelEntryWithBorders), false,
            propertyChanged: OnIsZeroByDefaultPropertyChanged,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Only a switch to true writes a zero, using the same three-way choice as an empty Text;
        /// switching back to false leaves the current text as it is.
        /// </summary>
        static void OnIsZeroByDefaultPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (FloatingLabelEntryWithBorders)bindable;

            if ((bool)newValue)
            {
                if (control.IsDecimal)
                    control.EntryField.Text = control.ReturnDecimalLocalizedString(Decimal.Zero.ToString());
                else
                    control.EntryField.Text = control.Keyboard == Keyboard.Text ? null : "0";
            }
        }

        #endregion
        public bool IsDecimal
        {
            get { return (bool)GetValue(IsDecimalProperty); }
            set { SetValue(IsDecimalProperty, value); }
        }

        public bool IsZeroByDefault
        {
            get { return (bool)GetValue(IsZeroByDefaultProperty); }
            set { SetValue(IsZeroByDefaultProperty, value); }
        }
        public bool Required
        {
            get { return (bool)GetValue(RequiredProperty); }
            set { SetValue(RequiredProperty, value); }
        }
        public Color AccentColor
        {
            get { return (Color)GetValue(AccentColorProperty); }
            set { SetValue(AccentColorProperty, value); }
        }
        public Keyboard Keyboard
        {
            get { return (Keyboard)GetValue(KeyboardProperty); }
            set { SetValue(KeyboardProperty, value); }
        }
        public bool IsPassword
        {
            get { return (bool)GetValue(IsPasswordProperty); }
            set { SetValue(IsPasswordProperty, value); }
        }
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public FloatingLabelEntryWithBorders()
        {
            InitializeComponent();
            // Any bindings declared on EntryField resolve against this control's properties.
            EntryField.BindingContext = this;

            // At construction the bindable properties still hold their defaults, so this first
            // border color reflects only those defaults until a handler runs again.
            EntryBorder.BorderColor = Required && string.IsNullOrEmpty(EntryField.Text) ? Color.Red : AccentColor;

            // On focus, the placeholder is restored when the field is empty, unless
            // IsZeroByDefault is meant to keep a zero there.
            EntryField.Focused += async (s, a) =>
            {
                EntryBorder.BorderColor = Required && string.IsNullOrEmpty(EntryField.Text) ? Color.Red : AccentColor;

                if (!IsZeroByDefault && (string.IsNullOrEmpty(EntryField.Text)))
                {
                    await Task.WhenAll(new Task[] { });
                    EntryField.Placeholder = Placeholder;
                }
            };

            // Runs on every keystroke and on programmatic writes such as the zero defaults above,
            // so the border tracks the text immediately. Clearing the field restores the
            // placeholder whatever IsZeroByDefault is.
            EntryField.TextChanged += async (s, a) =>
            {
                EntryBorder.BorderColor = Required && string.IsNullOrEmpty(EntryField.Text) ? Color.Red : AccentColor;
                if (string.IsNullOrEmpty(EntryField.Text))
                {
                    await Task.WhenAll(new Task[] { });
                    EntryField.Placeholder = Placeholder;
                }
            };

            // The same check runs on leaving the field, so a required field that is left empty
            // stays red.
            EntryField.Unfocused += async (s, a) =>
            {
                EntryBorder.BorderColor = Required && string.IsNullOrEmpty(EntryField.Text) ? Color.Red : AccentColor;
                if (string.IsNullOrEmpty(EntryField.Text) && !IsZeroByDefault)
                {
                    await Task.WhenAll(new Task[] { });
                    EntryField.Placeholder = Placeholder;
                }
            };
        }
		/// <summary>
		/// Turns a numeric string into two-decimal text using the resource culture's currency
		/// decimal separator. Parsing is invariant, so val must use '.' as its decimal point, and
		/// any unparseable input returns the fixed "0.00" with no separator conversion. Example:
		/// "3.5" parses to 3.5, is formatted as "3.50", and becomes "3,50" when the culture's
		/// separator is ",".
		/// </summary>
		string ReturnDecimalLocalizedString(string val)
		{
			float f;
			if (float.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out f))
			{
				// This formatting uses the current thread culture, which may already insert ',';
				// the replacements below convert in either direction.
				val = f.ToString("0.00");
			}
			else
			{
				return "0.00";
			}

			// Only "," and "." are handled; any other separator leaves the formatted text
			// unchanged.
			if (Localization.AppResources.Culture.NumberFormat.CurrencyDecimalSeparator == ",")
			{
				val = val.Replace(".", ",");
			}
			else if (Localization.AppResources.Culture.NumberFormat.CurrencyDecimalSeparator == ".")
			{
				val = val.Replace(",", ".");
			}
			return val;
		}
    }
}
