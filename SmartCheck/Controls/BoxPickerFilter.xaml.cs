/*
 * A dropdown-style view: the PickerText element from the XAML shows either a placeholder or the
 * name of the chosen VDO_ItemSelectorData, and OnLabelTapped opens PickerPopup with
 * ListItemsFilter and stores the awaited result in SelectedValueFilter. Every change of
 * SelectedValueFilter, whether it comes from that handler or from a binding, goes through
 * OnSelectedValuePropertyChanged to SetStyeText, which picks the label text and colour.
 * PlaceholderFilter and TextFontSize push their new values straight onto PickerText. All four
 * bindable properties default to two-way binding.
 */
using SmartCheck.Helpers;
using SmartCheck.Models.VDOs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace SmartCheck.Controls
{
    public partial class BoxPickerFilter : ContentView, IDisposable
    {
        #region Constructor
        public BoxPickerFilter()
        {
            // Loads the XAML and creates PickerText, which every property callback below writes
            // to.
            InitializeComponent();
        }
        #endregion

        #region Bindable Properties/Events

        /// <summary>
        /// Creates a list of dropdown items
        /// </summary>
        public static readonly BindableProperty ListItemsFilterProperty =
            BindableProperty.Create(
                nameof(ListItemsFilter),
                typeof(List<VDO_ItemSelectorData>),
                typeof(BoxPickerFilter),
                defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Text shown when no item is selected
        /// </summary>
        public static readonly BindableProperty PlaceholderFilterProperty =
            BindableProperty.Create(
                nameof(PlaceholderFilter),
                typeof(string),
                typeof(BoxPickerFilter),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnPlaceholderFilterPropertyChanged);

        /// <summary>
        /// Returns the object selected
        /// </summary>
        public static readonly BindableProperty SelectedValueFilterProperty =
            BindableProperty.Create(
                nameof(SelectedValueFilter),
                typeof(VDO_ItemSelectorData),
                typeof(BoxPickerFilter),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnSelectedValuePropertyChanged);

        /// <summary>
        /// Change the size of the font
        /// </summary>
        public static readonly BindableProperty TextFontSizeProperty =
            BindableProperty.Create(
                nameof(TextFontSize),
                typeof(int),
                typeof(BoxPickerFilter),
                default(int),
                BindingMode.TwoWay,
                propertyChanged: OnTextFontSizePropertyChanged);

        #endregion

        #region Property Events

        /// <summary>
        /// Event to return the object selected
        /// </summary>
        public event EventHandler ItemFilterSelected;

        #endregion

        #region Properties
        /// <summary>
        /// List items
        /// </summary>
        public List<VDO_ItemSelectorData> ListItemsFilter
        {
            // There is no change callback, so the list is read only when OnLabelTapped opens the
            // popup, and any replacement is picked up on the next open.
            get => (List<VDO_ItemSelectorData>)GetValue(ListItemsFilterProperty);
            set => SetValue(ListItemsFilterProperty, value);
        }

        /// <summary>
        /// Placeholder name
        /// </summary>
        private static void OnPlaceholderFilterPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var boxPicker = (BoxPickerFilter)bindable;
            // A null placeholder leaves the label text null. The text is replaced without checking
            // SelectedValueFilter, and SetStyeText brings back the selected name only on the next
            // selection change.
            boxPicker.PickerText.Text = newValue?.ToString();
        }
        public string PlaceholderFilter
        {
            get => (string)GetValue(PlaceholderFilterProperty);
            set => SetValue(PlaceholderFilterProperty, value);
        }

        /// <summary>
        /// Object selected
        /// </summary>
        private static void OnSelectedValuePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var boxPicker = (BoxPickerFilter)bindable;
            var originalValue = newValue as VDO_ItemSelectorData;
            // Setting the same value again raises no further change, so this does not re-enter the
            // callback.
            boxPicker.SelectedValueFilter = originalValue;
            // Runs on every real change, including a change to null, which brings the placeholder
            // back.
            boxPicker.SetStyeText();
        }
        public VDO_ItemSelectorData SelectedValueFilter
        {
            get => (VDO_ItemSelectorData)GetValue(SelectedValueFilterProperty);
            set => SetValue(SelectedValueFilterProperty, value);
        }

        /// <summary>
        /// Font size selected
        /// </summary>
        private static void OnTextFontSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var boxPicker = (BoxPickerFilter)bindable;
            // The callback fires only when the value differs from the current one, so the default
            // of 0 is never applied and the label keeps its XAML font size until another size is
            // set.
            boxPicker.PickerText.FontSize = (int)newValue;
        }
        public int TextFontSize
        {
            get => (int)GetValue(TextFontSizeProperty);
            set => SetValue(TextFontSizeProperty, value);
        }
        #endregion

        #region Custom Methods

        /// <summary>
        /// Sets the text style as placeholder or value selected
        /// </summary>
        private void SetStyeText()
        {
            // An item whose QuestionGroupOptionUid is null counts as no selection. For example,
            // choosing such an item shows PlaceholderFilter in the default colour, not its
            // QuestionOptionName.
            if (SelectedValueFilter != null && SelectedValueFilter.QuestionGroupOptionUid != null)
            {
                this.PickerText.Text = SelectedValueFilter.QuestionOptionName;
                this.PickerText.TextColor = Color.Black;
            }
            else
            {
                this.PickerText.Text = PlaceholderFilter;
                // Color.Default lets the platform choose the placeholder colour, unlike the
                // explicit black used for a chosen value.
                this.PickerText.TextColor = Color.Default;
            }

        }

        #endregion

        #region Events Methods		 

        /// <summary>
        /// Open the popup item list
        /// </summary>
        private async void OnLabelTapped(object sender, EventArgs e)
        {
            // Whatever the popup returns is stored, including null. Assigning it raises the
            // property change that restyles the label.
            SelectedValueFilter = await PickerPopup.ShowPickerList(ListItemsFilter);
        }
        #endregion

        #region Dispose

        public void Dispose()
        {
        }
        #endregion
    }
}
