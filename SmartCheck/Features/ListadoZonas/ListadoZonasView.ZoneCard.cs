/*
 * Builds a zone card in code and returns it to be used as the collection view's item template. The
 * card is a white frame holding a grid: a header row with an info icon, the zone name and a
 * download icon, then three status columns (in progress, periodic expired/pending, finished), each
 * with an icon heading and a bound count. Labels bind to properties of each item's binding
 * context. Taps on the card, the info icon and the download icon run commands looked up on the
 * collection view's own binding context, and pass the tapped item as the parameter. Styles, colors
 * and the image cache key factory are found by key, first in the page's resources and then in the
 * application's.
 */
using System.Linq;
using FFImageLoading.Forms;
using SmartCheck.Base;
using SmartCheck.Behaviors;
using SmartCheck.Helpers.Extensions;
using SmartCheck.Services.Animations;
using Xamarin.Forms;

namespace SmartCheck.Features.ListadoZonas {
	public partial class ListadoZonasView : BaseContentPage<ListadoZonasViewModel> {

			/* Tarjeta de zona: ItemTemplate de ZonesCollectionViewPhone */
			private object CreateZoneItem() {
				// Captured once so that every tap behavior resolves its command path against this
				// collection view rather than against the item.
				var zonesCollectionView = ZonesCollectionViewPhone;

				var root = new StackLayout();
				// Headless layout compression drops this wrapper StackLayout from the native view
				// tree, since it only hosts the card.
				CompressedLayout.SetIsHeadless(root, true);

				var card = new Frame {
					Margin = new Thickness(5, 0),
					BackgroundColor = Color.White,
					Style = (Style)FindResource("StyleTarget")
				};
				// A tap anywhere on the card runs SelectedZoneCommand from the collection view's
				// BindingContext, passing the tapped zone item.
				card.Behaviors.Add(CreateTapBehavior(zonesCollectionView, "BindingContext.SelectedZoneCommand"));

				var grid = new Grid {
					BackgroundColor = Color.White,
					ColumnSpacing = 3,
					VerticalOptions = LayoutOptions.Start
				};
				Grid.SetRow(grid, 0);
				Grid.SetColumn(grid, 0);

				var titleRow = new RowDefinition();
				// The title row is 60 high on tablets and 45 on phones; on any other idiom the
				// height is left at RowDefinition's default, which is Star.
				if (Device.Idiom == TargetIdiom.Tablet)
					titleRow.Height = 60;
				else if (Device.Idiom == TargetIdiom.Phone)
					titleRow.Height = 45;
				grid.RowDefinitions.Add(titleRow);
				// Row 1 holds the status headings, row 2 is a 1-unit line, and row 3 holds the
				// counts.
				grid.RowDefinitions.Add(new RowDefinition { Height = 45 });
				grid.RowDefinitions.Add(new RowDefinition { Height = 1 });
				grid.RowDefinitions.Add(new RowDefinition { Height = 45 });

				// Columns 0, 2 and 4 share the width equally for the three statuses; columns 1 and
				// 3 are 1 unit wide for the vertical lines.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 1 });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 1 });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				// Header: info icon, zone name and photo download icon, with a separator below
				var header = new StackLayout { Orientation = StackOrientation.Vertical };
				Grid.SetRow(header, 0);
				Grid.SetColumn(header, 0);
				// Spanning all 5 columns keeps the header across the full card width above the
				// status grid.
				Grid.SetColumnSpan(header, 5);
				CompressedLayout.SetIsHeadless(header, true);

				var titleLine = new StackLayout {
					Padding = new Thickness(0),
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.Center
				};
				CompressedLayout.SetIsHeadless(titleLine, true);

				var infoIcon = CreateIcon("SmartCheck.Resources.Images.iconoinfo.png", "IconInformation");
				// Runs InfoCommand with the tapped item. The icon sits inside the card, which has
				// its own tap behavior.
				infoIcon.Behaviors.Add(CreateTapBehavior(zonesCollectionView, "BindingContext.InfoCommand"));
				titleLine.Children.Add(infoIcon);

				var zoneName = new Label { Style = (Style)FindResource("TextTitleZoneTarget") };
				zoneName.SetBinding(Label.TextProperty, "ZoneName");
				titleLine.Children.Add(zoneName);

				var downloadIcon = new CachedImage();
				downloadIcon.Source = CreateImageSource("SmartCheck.Resources.Images.download_Images.png");
				// Shown only while the item's HasPhotosToDownload is true.
				downloadIcon.SetBinding(VisualElement.IsVisibleProperty, "HasPhotosToDownload");
				downloadIcon.CacheKeyFactory = (ICacheKeyFactory)FindResource("CustomKeyFactory");
				downloadIcon.Style = (Style)FindResource("IconInformation");
				downloadIcon.Behaviors.Add(CreateTapBehavior(zonesCollectionView, "BindingContext.DownloadZonePhotosCommand"));
				titleLine.Children.Add(downloadIcon);

				header.Children.Add(titleLine);
				header.Children.Add(new BoxView {
					Margin = new Thickness(0, 6),
					Style = (Style)FindResource("LineSeparator")
				});
				grid.Children.Add(header);

				// Grid lines between the status columns
				var horizontalLine = new BoxView {
					BackgroundColor = (Color)FindResource("AppPrimaryColor"),
					HeightRequest = 1
				};
				// Row 2 across all columns draws the line between the status headings and the
				// counts.
				Grid.SetRow(horizontalLine, 2);
				Grid.SetColumn(horizontalLine, 0);
				Grid.SetColumnSpan(horizontalLine, 5);
				grid.Children.Add(horizontalLine);

				// Lines go in separator columns 1 and 3, between the three status columns.
				grid.Children.Add(CreateVerticalLine(1));
				grid.Children.Add(CreateVerticalLine(3));

				// In progress
				grid.Children.Add(CreateStatusHeader("SmartCheck.Resources.Images.proceso.png", "txt_InProgress", 0));
				var inProgressCount = CreateCountLabel();
				Grid.SetRow(inProgressCount, 3);
				Grid.SetColumn(inProgressCount, 0);
				inProgressCount.SetBinding(Label.TextProperty, "ChecklistEncurso");
				grid.Children.Add(inProgressCount);

				// Periodic: expired / pending
				grid.Children.Add(CreateStatusHeader("SmartCheck.Resources.Images.periodico.png", "txt_Periodic", 2));
				// Shows "expired / pending" as three centered labels in the periodic column. Only
				// the expired count's color is bound, to TextColorCaducated.
				var periodicCounts = new StackLayout {
					HorizontalOptions = LayoutOptions.Center,
					Orientation = StackOrientation.Horizontal
				};
				Grid.SetRow(periodicCounts, 3);
				Grid.SetColumn(periodicCounts, 2);
				CompressedLayout.SetIsHeadless(periodicCounts, true);

				var expiredCount = CreateCountLabel();
				expiredCount.SetBinding(Label.TextProperty, "ChecklistPeriodicosCaducados");
				expiredCount.SetBinding(Label.TextColorProperty, "TextColorCaducated");
				periodicCounts.Children.Add(expiredCount);

				var countSeparator = CreateCountLabel();
				countSeparator.Text = "/";
				periodicCounts.Children.Add(countSeparator);

				var pendingCount = CreateCountLabel();
				pendingCount.SetBinding(Label.TextProperty, "ChecklistPeriodicosPorComenzar");
				periodicCounts.Children.Add(pendingCount);
				grid.Children.Add(periodicCounts);

				// Finished
				grid.Children.Add(CreateStatusHeader("SmartCheck.Resources.Images.enviado.png", "txt_Finished", 4));
				var sentCount = CreateCountLabel();
				Grid.SetRow(sentCount, 3);
				Grid.SetColumn(sentCount, 4);
				sentCount.SetBinding(Label.TextProperty, "ChecklistEnviados");
				grid.Children.Add(sentCount);

				card.Content = grid;
				root.Children.Add(card);
				return root;
			}

			/// <summary>
			/// Looks in the page's resources first, then in the application's. If the key is in
			/// neither, the application dictionary's indexer throws KeyNotFoundException. The casts
			/// at the call sites throw if the stored value has another type.
			/// </summary>
			private object FindResource(string key) {
				if (Resources != null && Resources.TryGetValue(key, out var resource))
					return resource;
				return Application.Current.Resources[key];
			}

			private static ImageSource CreateImageSource(string resource) {
				// Uses the project's image markup extension from code, with a null service
				// provider, to turn an embedded resource name into an ImageSource.
				return (ImageSource)new ImageResourceExtension { Source = resource }.ProvideValue(null);
			}

			private static string Translate(string key) {
				// Uses the translation markup extension the same way, turning a key such as
				// "txt_Periodic" into display text.
				return (string)new TranslateExtension { Text = key }.ProvideValue(null);
			}

			private static TapAnimCommandBehavior CreateTapBehavior(object source, string commandPath) {
				var behavior = new TapAnimCommandBehavior();
				behavior.SetValue(TapAnimCommandBehavior.AnimationTypeProperty, AnimationsClick.AnimationType.Fade);
				// The explicit source makes a path such as "BindingContext.InfoCommand" read the
				// collection view's BindingContext, then its InfoCommand property.
				behavior.SetBinding(TapAnimCommandBehavior.CommandProperty, new Binding(commandPath, source: source));
				// The "." path binds the parameter to the behavior's own binding context, so the
				// command gets the item.
				behavior.SetBinding(TapAnimCommandBehavior.CommandParameterProperty, new Binding("."));
				return behavior;
			}

			private CachedImage CreateIcon(string resource, string styleKey) {
				var image = new CachedImage();
				image.Source = CreateImageSource(resource);
				image.CacheKeyFactory = (ICacheKeyFactory)FindResource("CustomKeyFactory");
				image.Style = (Style)FindResource(styleKey);
				return image;
			}

			/// <summary>
			/// Spanning rows 1 to 3 lets the line run through the headings, the horizontal line and
			/// the counts.
			/// </summary>
			private BoxView CreateVerticalLine(int column) {
				var line = new BoxView {
					BackgroundColor = (Color)FindResource("AppPrimaryColor"),
					WidthRequest = 1
				};
				Grid.SetRow(line, 1);
				Grid.SetRowSpan(line, 3);
				Grid.SetColumn(line, column);
				return line;
			}

			/// <summary>
			/// column is expected to be one of the status columns 0, 2 or 4; the heading always
			/// goes in row 1.
			/// </summary>
			private StackLayout CreateStatusHeader(string icon, string textKey, int column) {
				var statusHeader = new StackLayout {
					HorizontalOptions = LayoutOptions.Center,
					Orientation = StackOrientation.Horizontal
				};
				Grid.SetRow(statusHeader, 1);
				Grid.SetColumn(statusHeader, column);
				CompressedLayout.SetIsHeadless(statusHeader, true);

				statusHeader.Children.Add(CreateIcon(icon, "IconBoxZone"));
				// One line with tail truncation keeps long translated text from wrapping in the
				// narrow star columns.
				statusHeader.Children.Add(new Label {
					LineBreakMode = LineBreakMode.TailTruncation,
					MaxLines = 1,
					Style = (Style)FindResource("TextInformationTarget"),
					Text = Translate(textKey)
				});
				return statusHeader;
			}

			/// <summary>
			/// Shares centering and style only; callers set the grid position, text bindings and
			/// color.
			/// </summary>
			private Label CreateCountLabel() {
				return new Label {
					HorizontalOptions = LayoutOptions.Center,
					Style = (Style)FindResource("TextInformationTarget")
				};
			}
	}
}
