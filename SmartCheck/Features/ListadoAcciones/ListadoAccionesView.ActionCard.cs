/*
 * Builds, in code, the card shown for each entry of the actions list. CreateActionItemTemplate
 * wraps CreateActionItem in a DataTemplate. CreateActionItem nests a bordered frame inside a
 * three-column grid, and the frame holds an inner grid of bound labels plus a state icon.
 * CreateListLabel produces the one-line labels, and FindResource resolves colors, styles,
 * converters and the cache key factory. On tablets the card gets taller rows, wider margins and a
 * larger icon.
 */
using FFImageLoading.Forms;
using SmartCheck.Base;
using SmartCheck.Behaviors;
using SmartCheck.Services.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Features.ListadoAcciones
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ListadoAccionesView : BaseContentPage<ListadoAccionesViewModel>
  {
    #region Public Functions
    
    #endregion

    #region Private Functions

    private DataTemplate CreateActionItemTemplate()
    {
      // The factory overload runs CreateActionItem once for each realized item, so every card gets
      // its own view tree rather than sharing one.
      return new DataTemplate(CreateActionItem);
    }

    private object CreateActionItem()
    {
      bool isTablet = Device.Idiom == TargetIdiom.Tablet;

      var rootGrid = new Grid();
      // The narrow outer columns act as side gutters. Across 1.04 stars on a 360-unit width, the
      // frame's column gets about 346 units and each gutter about 7.
      rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.02, GridUnitType.Star) });
      rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
      rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.02, GridUnitType.Star) });

      var frame = new Frame
      {
        BorderColor = (Color)FindResource("AppPrimaryColor"),
        Padding = new Thickness(0),
        Margin = new Thickness(0, 0, 0, 20),
        BackgroundColor = Color.White,
        HeightRequest = isTablet ? 120 : 100,
        HasShadow = false
      };
      Grid.SetColumn(frame, 1);

      var tapBehavior = new TapAnimCommandBehavior();
      tapBehavior.SetValue(TapAnimCommandBehavior.AnimationTypeProperty, AnimationsClick.AnimationType.Fade);
      // The command is sourced from the page because each card's BindingContext is its list item,
      // not the view model. The parameter binding "." passes that item itself.
      tapBehavior.SetBinding(TapAnimCommandBehavior.CommandProperty, new Binding("BindingContext.ItemListSelectedCommand", source: this));
      tapBehavior.SetBinding(TapAnimCommandBehavior.CommandParameterProperty, new Binding("."));
      frame.Behaviors.Add(tapBehavior);

      var innerGrid = new Grid
      {
        RowSpacing = 3,
        ColumnSpacing = 5,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        StyleId = "GridInsideList"
      };
      // The name scope is attached to this card's root grid, so looking up "GridInsideList" within
      // a card finds that card's inner grid.
      var nameScope = new NameScope();
      NameScope.SetNameScope(rootGrid, nameScope);
      nameScope.RegisterName("GridInsideList", innerGrid);

      // The first two rows are 30 units on phones and 40 on tablets. The last row stays at 40.
      innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(isTablet ? 40 : 30) });
      innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(isTablet ? 40 : 30) });
      innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
      innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.45, GridUnitType.Star) });
      innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.55, GridUnitType.Star) });

      var titleLabel = CreateListLabel(0, 0, new Thickness(10, 0, 0, 0), "ActionsListTitleText", "ActionName");
      Grid.SetColumnSpan(titleLabel, 2);
      titleLabel.FontAttributes = FontAttributes.Bold;
      innerGrid.Children.Add(titleLabel);

      // The right-column labels keep a right margin of 40, or 50 on tablets. That equals the icon
      // width plus its margin (20 + 20, or 30 + 20), so the text stops before the state icon.
      innerGrid.Children.Add(CreateListLabel(1, 1,
        isTablet ? new Thickness(20, 0, 50, 0) : new Thickness(10, 0, 40, 0), "ActionsListText", "Executor"));
      innerGrid.Children.Add(CreateListLabel(1, 0, new Thickness(10, 0, 0, 0), "ActionsListText", "ResponsibleText"));
      innerGrid.Children.Add(CreateListLabel(2, 0,
        isTablet ? new Thickness(10, 0, 0, 0) : new Thickness(10, 0, 0, 10), "ActionsListText", "EstimatedDate"));
      innerGrid.Children.Add(CreateListLabel(2, 1,
        isTablet ? new Thickness(20, 0, 50, 0) : new Thickness(10, 0, 40, 10), "ActionsListText", "ExecutionDate"));

      var stateImage = new CachedImage
      {
        CacheKeyFactory = (ICacheKeyFactory)FindResource("CustomKeyFactory"),
        Margin = new Thickness(0, 0, 20, 0),
        WidthRequest = isTablet ? 30 : 20,
        HorizontalOptions = LayoutOptions.EndAndExpand
      };
      // The icon spans all three rows of the right column and is pushed to its end, so it sits
      // vertically across the card's right edge.
      Grid.SetRow(stateImage, 0);
      Grid.SetRowSpan(stateImage, 3);
      Grid.SetColumn(stateImage, 1);
      // The source comes from the item's State, converted to an image by the StateIconConverter
      // resource.
      stateImage.SetBinding(CachedImage.SourceProperty,
        new Binding("State", converter: (IValueConverter)FindResource("StateIconConverter")));
      innerGrid.Children.Add(stateImage);

      frame.Content = innerGrid;
      rootGrid.Children.Add(frame);
      return rootGrid;
    }

    private Label CreateListLabel(int row, int column, Thickness margin, string styleKey, string path)
    {
      var label = new Label
      {
        Margin = margin,
        Style = (Style)FindResource(styleKey),
        MaxLines = 1,
        LineBreakMode = LineBreakMode.TailTruncation
      };
      Grid.SetRow(label, row);
      Grid.SetColumn(label, column);
      label.SetBinding(Label.TextProperty, new Binding(path));
      return label;
    }

    private object FindResource(string key)
    {
      // The page's own resources take precedence. Any other key falls through to the application
      // resources, and the ResourceDictionary indexer throws there if the key is absent too.
      if (Resources != null && Resources.TryGetValue(key, out object value))
        return value;
      return Application.Current.Resources[key];
    }

    #endregion
  }
}
