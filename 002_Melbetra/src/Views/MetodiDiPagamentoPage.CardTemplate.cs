/*
 * Builds the list cell for one saved payment card: a ViewCell holding a two-column, two-row grid
 * whose children bind to the row's item for selection, card number, expiry, circuit icon and a
 * delete command. LoadDataTemplate creates a new cell and grid on each call. FindResource resolves
 * style and color keys first from parentValues, in order, and then from application resources, so
 * parentValues must be filled before LoadDataTemplate runs for its entries to be used.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
	public partial class MetodiDiPagamentoPage : ViewPage
	{
		private sealed partial class CardRowTemplate
		{
			/// <summary>
			/// Ordered lookup chain for FindResource; VisualElements and ResourceDictionaries are
			/// searched, other entries are skipped, and null means only application resources are
			/// consulted.
			/// </summary>
			internal object[] parentValues;

			internal object LoadDataTemplate()
			{
				var cell = new ViewCell();
				var grid = new Grid();

				var nameScope = new NameScope();
				// The name scope is attached to the cell, so "grdFull" resolves within this cell
				// only.
				NameScope.SetNameScope(cell, nameScope);
				((INameScope)nameScope).RegisterName("grdFull", grid);
				// An existing StyleId is kept; the name is used only when none is set.
				if (grid.StyleId == null)
				{
					grid.StyleId = "grdFull";
				}

				// If the key is missing or is not a Style, the as cast yields null and the grid
				// gets no style.
				grid.Style = FindResource("metodoDiPagamento") as Style;
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				// Drawn first and shown only while the item's IsSelected is true; backgroundBox
				// sits on top inset by a margin of 1, so only a 1-unit edge of this box shows, as
				// a border.
				var selectedBox = new BoxView
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				selectedBox.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
				Grid.SetColumnSpan(selectedBox, 2);
				Grid.SetRowSpan(selectedBox, 2);
				// A missing key or a non-Color value leaves the default background.
				if (FindResource("Primary") is Color primary)
				{
					selectedBox.BackgroundColor = primary;
				}
				grid.Children.Add(selectedBox);

				var backgroundBox = new BoxView
				{
					Margin = new Thickness(1),
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				Grid.SetColumnSpan(backgroundBox, 2);
				Grid.SetRowSpan(backgroundBox, 2);
				if (FindResource("PrimaryWithAlpha006") is Color primaryWithAlpha)
				{
					backgroundBox.BackgroundColor = primaryWithAlpha;
				}
				grid.Children.Add(backgroundBox);

				var textStack = new StackLayout
				{
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(20),
					Spacing = 0
				};
				// No column is set, so the text occupies column 0 across both rows.
				Grid.SetRow(textStack, 0);
				Grid.SetRowSpan(textStack, 2);

				var numberLabel = new Label
				{
					FontFamily = "Montserrat",
					HorizontalOptions = LayoutOptions.StartAndExpand,
					TextColor = Color.Black,
					VerticalOptions = LayoutOptions.Center
				};
				// Dynamic resource, so the size follows later changes to rcm_Font18.
				numberLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font18");
				numberLabel.SetBinding(Label.TextProperty, "NumeriCartaDiCredito");
				textStack.Children.Add(numberLabel);

				var expiryLabel = new Label
				{
					FontFamily = "Montserrat",
					HorizontalOptions = LayoutOptions.StartAndExpand,
					TextColor = Color.Black,
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetRow(expiryLabel, 3);
				expiryLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font18");
				expiryLabel.SetBinding(Label.TextProperty, "Scadenza");
				textStack.Children.Add(expiryLabel);

				grid.Children.Add(textStack);

				var circuitImage = new SvgCachedImage
				{
					HorizontalOptions = LayoutOptions.EndAndExpand,
					VerticalOptions = LayoutOptions.Center,
					HeightRequest = 18,
					Margin = new Thickness(0, 15, 15, 0)
				};
				// Row 0 of column 0, end-aligned, so the icon overlays the right side of the text
				// area.
				Grid.SetRow(circuitImage, 0);
				// The bound value is formatted into a file name, e.g. Circuito "abc" gives
				// "abc.svg".
				circuitImage.SetBinding(CachedImage.SourceProperty, new Binding("Circuito", stringFormat: "{0}.svg"));
				grid.Children.Add(circuitImage);

				var deleteImage = new SvgCachedImage
				{
					HeightRequest = 18,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.EndAndExpand,
					Margin = new Thickness(0, 0, 15, 15)
				};
				Grid.SetRow(deleteImage, 1);
				// The delete icon is fixed rather than bound, converted once from its file name.
				deleteImage.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("delete.svg"));
				var deleteTap = new TapGestureRecognizer();
				// No CommandParameter is set, so the item's DeleteCard command receives null when
				// tapped.
				deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, "DeleteCard");
				deleteImage.GestureRecognizers.Add(deleteTap);
				grid.Children.Add(deleteImage);

				cell.View = grid;
				return cell;
			}

			/// <summary>
			/// Returns the first match: each parent is checked in turn, then application resources,
			/// otherwise null.
			/// </summary>
			private object FindResource(string key)
			{
				if (parentValues != null)
				{
					foreach (var parent in parentValues)
					{
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var elementValue))
						{
							return elementValue;
						}
						if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var dictionaryValue))
						{
							return dictionaryValue;
						}
					}
				}

				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
				{
					return applicationValue;
				}

				// Callers treat null as absent through their as and is checks.
				return null;
			}
		}
	}
}
