/*
 * Bordered multiline text editor built around an inner EditorField and EntryBorder from markup.
 * Placeholder, Keyboard and CanWrite are copied onto the inner editor in their change callbacks.
 * Text is left to bindings that resolve against this control, because the editor's binding context
 * is set to it. The border turns red when Required is true and the editor is empty, and otherwise
 * takes AccentColor. That colour is recomputed in the editor's focus, text-change and unfocus
 * handlers rather than in property callbacks.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class FloatingLabelEditorWithBorders : ContentView
    {

        /// <summary>
        /// Two-way by default, so a page binding to Text receives values set on this property from
        /// inside the control.
        /// </summary>
        public static BindableProperty TextProperty =
          BindableProperty.Create(
               propertyName: "Text",
               returnType: typeof(string),
               declaringType: typeof(FloatingLabelEditorWithBorders),
               defaultValue: null,
               defaultBindingMode: BindingMode.TwoWay);

        public static BindableProperty PlaceholderProperty =
         BindableProperty.Create(
              propertyName: "Placeholder",
              returnType: typeof(string),
              declaringType: typeof(FloatingLabelEditorWithBorders),
              defaultValue: null,
              defaultBindingMode: BindingMode.TwoWay,
              propertyChanged: (bindable, oldVal, newval) =>
              {
                  FloatingLabelEditorWithBorders ctrl = (FloatingLabelEditorWithBorders)bindable;
                  ctrl.EditorField.Placeholder = (string)newval;
              });

        /// <summary>
        /// Change callbacks fire only when the value changes, so the inner editor keeps its own
        /// keyboard until a value other than the default is assigned.
        /// </summary>
        public static BindableProperty KeyboardProperty =
          BindableProperty.Create(
               propertyName: "Keyboard",
               returnType: typeof(Keyboard),
               declaringType: typeof(FloatingLabelEditorWithBorders),
               defaultValue: Keyboard.Default,
               defaultBindingMode: BindingMode.OneWay,
               propertyChanged: (bindable, oldVal, newVal) =>
               {
                 FloatingLabelEditorWithBorders ctrl = (FloatingLabelEditorWithBorders)bindable;
                 ctrl.EditorField.Keyboard = (Keyboard)newVal;
               });

        /// <summary>
        /// Has no change callback; the colour is read only when the border is recomputed.
        /// </summary>
        public static BindableProperty AccentColorProperty =
          BindableProperty.Create(
               propertyName: "AccentColor",
               returnType: typeof(Color),
               declaringType: typeof(FloatingLabelEditorWithBorders),
               defaultValue: Color.Accent,
               defaultBindingMode: BindingMode.OneWay
               );

        /// <summary>
        /// Paired with empty editor text to pick the red border. IsNullOrEmpty treats null and ""
        /// alike.
        /// </summary>
        public static BindableProperty RequiredProperty =
         BindableProperty.Create(
              propertyName: "Required",
              returnType: typeof(bool),
              declaringType: typeof(FloatingLabelEditorWithBorders),
              defaultValue: null,
              defaultBindingMode: BindingMode.TwoWay
              );

        /// <summary>
        /// Defaults to true. Setting it to false makes the inner editor read-only through
        /// OnCanWritePropertyChanged.
        /// </summary>
        public static BindableProperty CanWriteProperty =
         BindableProperty.Create(
              propertyName: "CanWrite",
              returnType: typeof(bool),
              declaringType: typeof(FloatingLabelEditorWithBorders),
              defaultValue: true,
              defaultBindingMode: BindingMode.TwoWay,
              propertyChanged: OnCanWritePropertyChanged);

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

        static void OnCanWritePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var entryControl = (FloatingLabelEditorWithBorders)bindable;
            entryControl.EditorField.IsReadOnly = !(bool)newValue;
        }
        public bool CanWrite
        {
            get { return (bool)GetValue(CanWriteProperty); }
            set { SetValue(CanWriteProperty, value); }
        }
        public FloatingLabelEditorWithBorders()
        {

            InitializeComponent();

            // Lets bindings on EditorField resolve against this control's properties, such as
            // Text, instead of the page's binding context.
            EditorField.BindingContext = this;

            // Keeps the editor at its laid-out height instead of growing with its content.
            EditorField.AutoSize = EditorAutoSizeOption.Disabled;

            // Sets the border before any editor event fires. The same rule is re-applied in each
            // handler below.
            EntryBorder.BorderColor = (Required && string.IsNullOrEmpty(EditorField.Text)) ? Color.Red : AccentColor;

            // On focus, re-evaluates the border and, if the editor is empty, puts the Placeholder
            // value back onto it.
            EditorField.Focused += async (s, a) =>
            {
                EntryBorder.BorderColor = (Required && string.IsNullOrEmpty(EditorField.Text)) ? Color.Red : AccentColor;

                if (string.IsNullOrEmpty(EditorField.Text))
                {
                    await Task.WhenAll();
                    EditorField.Placeholder = Placeholder;
                }
            };

            // Each text change re-evaluates the border, so typing the first character clears the
            // red marker and deleting the last one brings it back.
            EditorField.TextChanged += async (s, a) =>
            {
                EntryBorder.BorderColor = (Required && string.IsNullOrEmpty(EditorField.Text)) ? Color.Red : AccentColor;

                if (!string.IsNullOrEmpty(EditorField.Text))
                {
                    await Task.WhenAll();
                }
                else
                {
                    await Task.WhenAll();
                }
            };

            // Leaving an empty required editor shows red again and restores the placeholder.
            EditorField.Unfocused += async (s, a) =>
            {
                EntryBorder.BorderColor = (Required && string.IsNullOrEmpty(EditorField.Text)) ? Color.Red : AccentColor;

                if (string.IsNullOrEmpty(EditorField.Text))
                {
                    await Task.WhenAll();
                    EditorField.Placeholder = Placeholder;
                }
            };
        }
    }
}
