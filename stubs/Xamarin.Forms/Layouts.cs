// Stand-in for Xamarin.Forms layouts and item views: Layout/Layout<T>, Grid (row/column definitions,
// attached Row/Column/spans), StackLayout, ScrollView, ContentView, Frame, ViewCell, BindableLayout,
// CompressedLayout, and CollectionView, which materialises one view per item from its ItemTemplate
// (or selector) with the item as BindingContext. No measuring or arranging takes place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Of<Layout, Thickness>("Padding");
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Of<Layout, bool>("IsClippedToBounds");
        public static readonly BindableProperty CascadeInputTransparentProperty = BindableProperty.Of<Layout, bool>("CascadeInputTransparent", true);
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }
        public bool CascadeInputTransparent { get => (bool)GetValue(CascadeInputTransparentProperty); set => SetValue(CascadeInputTransparentProperty, value); }
        /// <summary>
        /// Does nothing in this stub, whereas in Xamarin.Forms this method forces a new measure and
        /// arrange pass of the layout's children.
        /// </summary>
        public void ForceLayout() { }
        /// <summary>
        /// Never raised in this stub; in Xamarin.Forms it fires when the layout's children change
        /// size or position during a layout pass.
        /// </summary>
        public event EventHandler LayoutChanged;
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        public IList<T> Children { get; }
        protected Layout() { Children = new OwnedCollection<T>(c => { AddLogical(c); OnAdded(c); }, c => { RemoveLogical(c); OnRemoved(c); }); }
        protected virtual void OnAdded(T view) { }
        protected virtual void OnRemoved(T view) { }
    }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Of<RowDefinition, GridLength>("Height", GridLength.Star);
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Of<ColumnDefinition, GridLength>("Width", GridLength.Star);
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public class DefinitionCollection<T> : ObservableCollection<T> where T : BindableObject { }
    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition> { }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Of<Grid, double>("RowSpacing", 6d);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Of<Grid, double>("ColumnSpacing", 6d);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create("RowDefinitions", typeof(RowDefinitionCollection), typeof(Grid),
            null, defaultValueCreator: b => new RowDefinitionCollection());
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create("ColumnDefinitions", typeof(ColumnDefinitionCollection), typeof(Grid),
            null, defaultValueCreator: b => new ColumnDefinitionCollection());

        public static int GetRow(BindableObject b) => (int)b.GetValue(RowProperty);
        public static int GetColumn(BindableObject b) => (int)b.GetValue(ColumnProperty);
        public static int GetRowSpan(BindableObject b) => (int)b.GetValue(RowSpanProperty);
        public static int GetColumnSpan(BindableObject b) => (int)b.GetValue(ColumnSpanProperty);
        public static void SetRow(BindableObject b, int value) => b.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject b, int value) => b.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject b, int value) => b.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(BindableObject b, int value) => b.SetValue(ColumnSpanProperty, value);

        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }
        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }

        internal override IEnumerable<BindableObject> ContextChildren =>
            base.ContextChildren.Concat(RowDefinitions).Concat(ColumnDefinitions);
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Of<StackLayout, StackOrientation>("Orientation");
        public static readonly BindableProperty SpacingProperty = BindableProperty.Of<StackLayout, double>("Spacing", 6d);
        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public static class CompressedLayout
    {
        public static readonly BindableProperty IsHeadlessProperty = BindableProperty.CreateAttached("IsHeadless", typeof(bool), typeof(CompressedLayout), false);
        public static bool GetIsHeadless(BindableObject b) => (bool)b.GetValue(IsHeadlessProperty);
        public static void SetIsHeadless(BindableObject b, bool value) => b.SetValue(IsHeadlessProperty, value);
    }

    /// <summary>Helper: a bindable "Content" view slot that keeps the view a logical child.</summary>
    internal static class ContentSlot
    {
        public static BindableProperty Create<TOwner>(string name = "Content") => BindableProperty.Create(name, typeof(View), typeof(TOwner), null,
            propertyChanged: (b, o, n) => { var e = (Element)b; e.RemoveLogical(o as Element); e.AddLogical(n as Element); });
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = ContentSlot.Create<ScrollView>();
        public static readonly BindableProperty OrientationProperty = BindableProperty.Of<ScrollView, ScrollOrientation>("Orientation");
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Of<ScrollView, ScrollBarVisibility>("VerticalScrollBarVisibility");
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Of<ScrollView, ScrollBarVisibility>("HorizontalScrollBarVisibility");
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        /// <summary>
        /// Returns an already completed task and leaves the scroll position unchanged; in
        /// Xamarin.Forms the task completes once the platform has actually scrolled and ScrollX and
        /// ScrollY are updated.
        /// </summary>
        public Task ScrollToAsync(double x, double y, bool animated) => Task.CompletedTask;
        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated) => Task.CompletedTask;
    }

    public enum ScrollToPosition { MakeVisible, Start, Center, End }

    public class TemplatedView : Layout { }

    [ContentProperty("Content")]
    public class ContentView : TemplatedView
    {
        public static readonly BindableProperty ContentProperty = ContentSlot.Create<ContentView>();
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Of<Frame, Color>("BorderColor", Color.Default);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Of<Frame, bool>("HasShadow", true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Of<Frame, float>("CornerRadius", -1f);
        public Frame() { Padding = new Thickness(20); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    public abstract class Cell : Element { }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View view;
        public View View { get => view; set { RemoveLogical(view); view = value; AddLogical(value); } }
    }

    /// <summary>Makes one view per item: from the template (or the selector's pick), with the item as its BindingContext.</summary>
    internal static class ItemViews
    {
        public static View Make(object item, DataTemplate template, BindableObject container)
        {
            if (template is DataTemplateSelector sel) template = sel.SelectTemplate(item, container);
            object content = template != null ? template.CreateContent() : new Label { Text = item?.ToString() };
            var view = content is ViewCell cell ? cell.View : content as View
                ?? throw new InvalidOperationException("An item template must make a View or a ViewCell, not " + content);
            view.BindingContext = item;
            return view;
        }
    }

    public static class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(Layout<View>), null,
            propertyChanged: (b, o, n) => Watch((Layout<View>)b, o as INotifyCollectionChanged, n as INotifyCollectionChanged));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(Layout<View>), null,
            propertyChanged: (b, o, n) => Build((Layout<View>)b));
        public static readonly BindableProperty ItemTemplateSelectorProperty = BindableProperty.CreateAttached("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(Layout<View>), null,
            propertyChanged: (b, o, n) => Build((Layout<View>)b));
        /// <summary>
        /// Build never reads this property, so a Layout whose items source is empty shows no
        /// children here. In Xamarin.Forms the EmptyView is shown in the layout when the items
        /// source has no items.
        /// </summary>
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.CreateAttached("EmptyView", typeof(object), typeof(Layout<View>), null);
        static readonly BindableProperty HandlerProperty = BindableProperty.CreateAttached("BindableLayoutHandler", typeof(NotifyCollectionChangedEventHandler), typeof(Layout<View>));

        public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);
        public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);
        public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
        public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);
        public static DataTemplateSelector GetItemTemplateSelector(BindableObject b) => (DataTemplateSelector)b.GetValue(ItemTemplateSelectorProperty);
        public static void SetItemTemplateSelector(BindableObject b, DataTemplateSelector value) => b.SetValue(ItemTemplateSelectorProperty, value);

        static void Watch(Layout<View> layout, INotifyCollectionChanged old, INotifyCollectionChanged now)
        {
            var h = (NotifyCollectionChangedEventHandler)layout.GetValue(HandlerProperty);
            if (h == null) { h = (s, e) => Build(layout); layout.SetValue(HandlerProperty, h); }
            if (old != null) old.CollectionChanged -= h;
            if (now != null) now.CollectionChanged += h;
            Build(layout);
        }

        static void Build(Layout<View> layout)
        {
            var items = GetItemsSource(layout);
            if (items == null) return;
            layout.Children.Clear();
            var template = (DataTemplate)GetItemTemplateSelector(layout) ?? GetItemTemplate(layout);
            foreach (var item in items.Cast<object>().ToList()) layout.Children.Add(ItemViews.Make(item, template, layout));
        }
    }

    public abstract class ItemsLayout : BindableObject, IItemsLayout
    {
        protected ItemsLayout(ItemsLayoutOrientation orientation) { Orientation = orientation; }
        public ItemsLayoutOrientation Orientation { get; }
        public SnapPointsType SnapPointsType { get; set; }
        public SnapPointsAlignment SnapPointsAlignment { get; set; }
    }

    public enum SnapPointsType { None, Mandatory, MandatorySingle }
    public enum SnapPointsAlignment { Start, Center, End }

    public class LinearItemsLayout : ItemsLayout
    {
        public LinearItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public static readonly IItemsLayout Vertical = new LinearItemsLayout(ItemsLayoutOrientation.Vertical), Horizontal = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
        public double ItemSpacing { get; set; }
    }

    public class GridItemsLayout : ItemsLayout
    {
        public GridItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public GridItemsLayout(int span, ItemsLayoutOrientation orientation) : base(orientation) { Span = span; }
        public int Span { get; set; } = 1;
        public double HorizontalItemSpacing { get; set; }
        public double VerticalItemSpacing { get; set; }
    }

    public interface IItemsLayout { }

    public class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Of<ItemsView, IEnumerable>("ItemsSource", null, BindingMode.OneWay,
            (b, o, n) => ((ItemsView)b).SourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Of<ItemsView, DataTemplate>("ItemTemplate", null, BindingMode.OneWay,
            (b, o, n) => ((ItemsView)b).Rebuild());
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.Of<ItemsView, object>("EmptyView", null, BindingMode.OneWay,
            (b, o, n) => ((ItemsView)b).Rebuild());
        public static readonly BindableProperty EmptyViewTemplateProperty = BindableProperty.Of<ItemsView, DataTemplate>("EmptyViewTemplate");
        public static readonly BindableProperty RemainingItemsThresholdProperty = BindableProperty.Of<ItemsView, int>("RemainingItemsThreshold", -1);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Of<ItemsView, ScrollBarVisibility>("VerticalScrollBarVisibility");
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Of<ItemsView, ScrollBarVisibility>("HorizontalScrollBarVisibility");

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }
        public DataTemplate EmptyViewTemplate { get => (DataTemplate)GetValue(EmptyViewTemplateProperty); set => SetValue(EmptyViewTemplateProperty, value); }
        public int RemainingItemsThreshold { get => (int)GetValue(RemainingItemsThresholdProperty); set => SetValue(RemainingItemsThresholdProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }

        readonly List<View> itemViews = new List<View>();
        /// <summary>The views made for the current items, in order (what the screen would show).</summary>
        public IReadOnlyList<View> ItemViews => itemViews.AsReadOnly();
        Element shownEmptyView;

        void SourceChanged(INotifyCollectionChanged old, INotifyCollectionChanged now)
        {
            if (old != null) old.CollectionChanged -= OnCollectionChanged;
            if (now != null) now.CollectionChanged += OnCollectionChanged;
            Rebuild();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        internal void Rebuild()
        {
            foreach (var v in itemViews) RemoveLogical(v);
            itemViews.Clear();
            RemoveLogical(shownEmptyView); shownEmptyView = null;
            var items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            foreach (var item in items) { var v = global::Xamarin.Forms.ItemViews.Make(item, ItemTemplate, this); itemViews.Add(v); AddLogical(v); }
            // Only an EmptyView that is itself a View is shown; a string or other object, and
            // EmptyViewTemplate, are ignored here. In Xamarin.Forms a string EmptyView is
            // displayed as text, and other objects can be shown through EmptyViewTemplate.
            if (items.Count == 0 && EmptyView is View empty) AddLogical(shownEmptyView = empty);
        }

        /// <summary>
        /// Both ScrollTo overloads have empty bodies, so no scroll request is raised. In
        /// Xamarin.Forms they ask the platform to bring the given index or item into view.
        /// </summary>
        public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) { }
        public void ScrollTo(object item, object group = null, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) { }
        /// <summary>
        /// Never raised in this stub, whatever RemainingItemsThreshold holds. In Xamarin.Forms it
        /// fires when scrolling brings the number of unseen items down to that threshold.
        /// </summary>
        public event EventHandler RemainingItemsThresholdReached;
    }

    public class StructuredItemsView : ItemsView
    {
        public static readonly BindableProperty HeaderProperty = ContentSlotObject("Header");
        public static readonly BindableProperty FooterProperty = ContentSlotObject("Footer");
        public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Of<StructuredItemsView, IItemsLayout>("ItemsLayout");
        public static readonly BindableProperty ItemSizingStrategyProperty = BindableProperty.Of<StructuredItemsView, ItemSizingStrategy>("ItemSizingStrategy");
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public IItemsLayout ItemsLayout { get => (IItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
        public ItemSizingStrategy ItemSizingStrategy { get => (ItemSizingStrategy)GetValue(ItemSizingStrategyProperty); set => SetValue(ItemSizingStrategyProperty, value); }

        static BindableProperty ContentSlotObject(string name) => BindableProperty.Create(name, typeof(object), typeof(StructuredItemsView), null,
            propertyChanged: (b, o, n) => { var e = (Element)b; e.RemoveLogical(o as Element); e.AddLogical(n as Element); });
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IReadOnlyList<object> previous, IReadOnlyList<object> current) { PreviousSelection = previous; CurrentSelection = current; }
        public IReadOnlyList<object> PreviousSelection { get; } public IReadOnlyList<object> CurrentSelection { get; }
    }

    public class SelectableItemsView : StructuredItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Of<SelectableItemsView, SelectionMode>("SelectionMode");
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Of<SelectableItemsView, object>("SelectedItem", null, BindingMode.TwoWay,
            (b, o, n) => ((SelectableItemsView)b).SelectedDidChange(o, n));
        public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Of<SelectableItemsView, ICommand>("SelectionChangedCommand");
        public static readonly BindableProperty SelectionChangedCommandParameterProperty = BindableProperty.Of<SelectableItemsView, object>("SelectionChangedCommandParameter");
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
        public object SelectionChangedCommandParameter { get => GetValue(SelectionChangedCommandParameterProperty); set => SetValue(SelectionChangedCommandParameterProperty, value); }
        /// <summary>
        /// A plain list in this stub: adding or removing items raises no SelectionChanged and runs
        /// no SelectionChangedCommand. In Xamarin.Forms SelectedItems is a bindable property whose
        /// changes do both.
        /// </summary>
        public IList<object> SelectedItems { get; } = new List<object>();
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        void SelectedDidChange(object o, object n)
        {
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(o == null ? new object[0] : new[] { o }, n == null ? new object[0] : new[] { n }));
            var p = SelectionChangedCommandParameter;
            if (SelectionChangedCommand != null && SelectionChangedCommand.CanExecute(p)) SelectionChangedCommand.Execute(p);
        }
    }

    /// <summary>
    /// IsGrouped is a plain property here and Rebuild never reads it, so items are always laid out
    /// as one flat list. In Xamarin.Forms, when it is true, the items source is treated as a list
    /// of groups and the items are shown group by group.
    /// </summary>
    public class GroupableItemsView : SelectableItemsView { public bool IsGrouped { get; set; } }

    public class CollectionView : GroupableItemsView { }
}
