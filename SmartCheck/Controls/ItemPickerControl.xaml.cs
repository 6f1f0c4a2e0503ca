/*
 * Builds a bindable picker from a tappable label and an image. Its bindable properties carry the
 * item list, the current selection, the placeholder, colors, the image and sizes, and their change
 * handlers push values straight into the XAML children PickerText, PickerImage and Underline.
 * Tapping the label awaits PickerPopup.ShowPickerList over ListItemsFilter and stores a non-null
 * result in SelectedValueFilter. It then runs FilterTapCommand and raises ItemFilterSelected.
 * SetStyeText sets the label text and color, choosing between the selected item's name and the
 * placeholder, and runs whenever the selection or placeholder changes.
 */
using Rg.Plugins.Popup.Services;
using SmartCheck.Models.VDOs;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemPickerControl : ContentView, IDisposable
    {
        /// <summary>
        /// Raised after FilterTapCommand, and only when the popup returned a non-null item; it
        /// carries EventArgs.Empty, so handlers read the choice from SelectedValueFilter.
        /// </summary>
        public event EventHandler ItemFilterSelected;

        /// <summary>
        /// Declared two-way, but nothing in this control writes it; it is only read on each tap to
        /// feed the popup, so replacing the list affects the next tap, not the current label.
        /// </summary>
        public static readonly BindableProperty ListItemsFilterProperty =
            BindableProperty.Create("ListItemsFilter", typeof(List<VDO_ItemSelectorData>), typeof(SmartCheck.Controls.ItemPickerControl), null, BindingMode.TwoWay);

        public List<VDO_ItemSelectorData> ListItemsFilter
        {
            get => (List<VDO_ItemSelectorData>)GetValue(ListItemsFilterProperty);
            set => SetValue(ListItemsFilterProperty, value);
        }

        public static readonly BindableProperty PlaceholderFilterProperty =
            BindableProperty.Create("PlaceholderFilter", typeof(string), typeof(SmartCheck.Controls.ItemPickerControl), null, BindingMode.TwoWay, propertyChanged: OnPlaceholderFilterPropertyChanged);

        /// <summary>
        /// Re-renders the label so a new placeholder shows at once when nothing is selected; while
        /// an item is selected, SetStyeText keeps the item name and the new placeholder stays
        /// hidden.
        /// </summary>
        private static void OnPlaceholderFilterPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ItemPickerControl ucFilter = (ItemPickerControl)bindable;
            ucFilter.SetStyeText();
        }

        public string PlaceholderFilter
        {
            get => (string)GetValue(PlaceholderFilterProperty);
            set => SetValue(PlaceholderFilterProperty, value);
        }

        /// <summary>
        /// No change handler here or on TextColor below: a new color reaches PickerText only the
        /// next time SetStyeText runs, that is when the selection or the placeholder changes.
        /// </summary>
        public static readonly BindableProperty ColorPlaceholderProperty =
                BindableProperty.Create("ColorPlaceholder", typeof(Color), typeof(SmartCheck.Controls.ItemPickerControl), default(Color), BindingMode.TwoWay);

        public Color ColorPlaceholder
        {
            get => (Color)GetValue(ColorPlaceholderProperty);
            set => SetValue(ColorPlaceholderProperty, value);
        }

        public static readonly BindableProperty TextColorProperty =
        BindableProperty.Create("TextColor", typeof(Color), typeof(SmartCheck.Controls.ItemPickerControl), default(Color), BindingMode.TwoWay);

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create("ImageSource", typeof(string), typeof(SmartCheck.Controls.ItemPickerControl), null, BindingMode.TwoWay, propertyChanged: OnImageSourcePropertyChanged);

        private static void OnImageSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ItemPickerControl ucFilter = (ItemPickerControl)bindable;
            // The string is resolved as an embedded resource stream through
            // ImageResourceExtension, not as a file path or URI.
            ucFilter.PickerImage.Source = ImageResourceExtension.GetStreamForResource(newValue.ToString());
        }

        public static readonly BindableProperty FilterTapCommandProperty =
              BindableProperty.Create("FilterTapCommand", typeof(ICommand), typeof(SmartCheck.Controls.ItemPickerControl), null, BindingMode.TwoWay);

        public ICommand FilterTapCommand
        {
            get => (ICommand)GetValue(FilterTapCommandProperty);
            set => SetValue(FilterTapCommandProperty, value);
        }

        public static readonly BindableProperty FilterTapCommandParameterProperty =
            BindableProperty.Create("FilterTapCommandParameter", typeof(object), typeof(SmartCheck.Controls.ItemPickerControl), null, BindingMode.OneWay);

        public object FilterTapCommandParameter
        {
            get => GetValue(FilterTapCommandParameterProperty);
            set => SetValue(FilterTapCommandParameterProperty, value);
        }

        public string ImageSource
        {
            get => (string)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public static readonly BindableProperty ImageHeightProperty =
            BindableProperty.Create("ImageHeight", typeof(string), typeof(SmartCheck.Controls.ItemPickerControl), null, BindingMode.TwoWay, propertyChanged: OnImageHeightPropertyChanged);

        private static void OnImageHeightPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ItemPickerControl ucFilter = (ItemPickerControl)bindable;
            // The TryParse result is not checked; text that fails to parse, or null, leaves value
            // at 0, so "24" gives a height request of 24 but "abc" gives 0.
            Double.TryParse((string)newValue, out Double value);
            ucFilter.PickerImage.HeightRequest = value;
        }

        public string ImageHeight
        {
            get => (string)GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }


        public static readonly BindableProperty SelectedValueFilterProperty =
            BindableProperty.Create("SelectedValueFilter", typeof(VDO_ItemSelectorData), typeof(SmartCheck.Controls.ItemPickerControl), null, BindingMode.TwoWay, propertyChanged: OnSelectedValuePropertyChanged);

        /// <summary>
        /// Fires for taps and for changes from a bound source alike, so the label follows
        /// selections made outside the control; BindableProperty skips this handler when the new
        /// value equals the old one.
        /// </summary>
        private static void OnSelectedValuePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ItemPickerControl ucFilter = (ItemPickerControl)bindable;
            ucFilter.SetStyeText();
        }
        public VDO_ItemSelectorData SelectedValueFilter
        {
            get => (VDO_ItemSelectorData)GetValue(SelectedValueFilterProperty);
            set => SetValue(SelectedValueFilterProperty, value);
        }

        public static readonly BindableProperty TextFontSizeProperty =
            BindableProperty.Create("TextFontSize", typeof(int), typeof(SmartCheck.Controls.ItemPickerControl), 0, BindingMode.TwoWay, propertyChanged: OnTextFontSizePropertyChanged);

        private static void OnTextFontSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ItemPickerControl ucFilter = (ItemPickerControl)bindable;
            // The default of 0 never passes through here, because handlers run only on change, so
            // PickerText keeps its XAML font size until a value is assigned.
            ucFilter.PickerText.FontSize = (int)newValue;
        }
        public int TextFontSize
        {
            get => (int)GetValue(TextFontSizeProperty);
            set => SetValue(TextFontSizeProperty, value);
        }
        public static readonly BindableProperty HasUnderlineProperty =
            BindableProperty.Create("HasUnderline", typeof(bool), typeof(SmartCheck.Controls.ItemPickerControl), false, BindingMode.TwoWay, propertyChanged: OnHasUnderlinePropertyChanged);

        private static void OnHasUnderlinePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Likewise the default false is not applied at construction; Underline keeps its XAML
            // visibility until HasUnderline is assigned.
            ItemPickerControl ucFilter = (ItemPickerControl)bindable;
            (ucFilter.Underline).IsVisible = (bool)newValue;
        }
        public bool HasUnderline
        {
            get => (bool)GetValue(HasUnderlineProperty);
            set => SetValue(HasUnderlineProperty, value);
        }

        public ItemPickerControl()
        {
            InitializeComponent();
        }

        void SetStyeText()
        {
            // if have item selected
            if (SelectedValueFilter != null && SelectedValueFilter.QuestionOptionUid != null)
            {
                PickerText.Text = SelectedValueFilter.QuestionOptionName;
                PickerText.TextColor = TextColor;
            }
            else
            {
                PickerText.Text = PlaceholderFilter;
                PickerText.TextColor = ColorPlaceholder;
            }
        }

        async void OnLabelTapped(object sender, EventArgs e)
        {
            // Each tap opens the popup on the current ListItemsFilter; a null result leaves the
            // selection untouched and runs neither the command nor the event.
            var result = await PickerPopup.ShowPickerList(ListItemsFilter);
            if (result != null)
            {
                // Set before the command and the event, so the label is already redrawn and a
                // two-way bound source already holds the choice when they run.
                SelectedValueFilter = result;
                if (FilterTapCommand != null)
                {
                    // Executed without a CanExecute check, with the separately bound parameter
                    // rather than the picked item.
                    FilterTapCommand.Execute(FilterTapCommandParameter);
                }
                ItemFilterSelected?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {

        }
    }
}
