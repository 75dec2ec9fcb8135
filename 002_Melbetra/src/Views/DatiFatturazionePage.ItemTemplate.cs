/*
 * Builds the row template for a list: each item becomes a padded grid with an SVG icon on the left
 * and a name label on the right, both filled by binding to the item's "svg" and "name" properties.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace Melbetra.Views {
    public partial class DatiFatturazionePage {

        private static DataTemplate CreateItemTemplate() {
            // The lambda runs for each row created, so every row gets its own grid, image and
            // label.
            return new DataTemplate(() => {
                var grid = new Grid {
                    Padding = new Thickness(20d, 5d, 20d, 5d),
                    ColumnSpacing = 0d
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // Column 1 holds no child, so it acts as a gap taking 0.2/0.6 of the star width;
                // e.g. 400 wide minus 40 padding minus the 50-wide icon leaves 310, giving about
                // 103 of gap and 207 for the label.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2d, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4d, GridUnitType.Star) });

                var svg = new SvgCachedImage {
                    HeightRequest = 30d,
                    WidthRequest = 50d
                };
                Grid.SetColumn(svg, 0);
                svg.SetBinding(CachedImage.SourceProperty, "svg");
                grid.Children.Add(svg);

                var label = new Label {
                    Padding = new Thickness(0d),
                    FontFamily = "Montserrat",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(label, 2);
                label.SetBinding(Label.TextProperty, "name");
                grid.Children.Add(label);

                return grid;
            });
        }
    }
}
