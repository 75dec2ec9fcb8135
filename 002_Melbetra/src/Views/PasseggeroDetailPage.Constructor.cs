/*
 * Sets up a detail page whose picker shows each nation row as a flag image, a dial code and a
 * name. The constructor loads the page markup, then hooks the binding context change. The handler
 * builds the row template in code and assigns it to the picker, so every row binds to the item's
 * "svg", "dial_code" and "name" values.
 */
using System;
using Xamarin.Forms;
using FFImageLoading;
using Melbetra.ViewModels;
using Xamarin.Forms.Xaml;
using Nostromo;

namespace Melbetra.Views
{
    public partial class PasseggeroDetailPage : ViewPage
    {
        public PasseggeroDetailPage()
        {
            this.InitializeComponent();

            // Subscribed after InitializeComponent so that the picker exists when the handler
            // first runs; each later context change rebuilds the template.
            BindingContextChanged += PasseggeroDetailPage_BindingContextChanged;
        }

        private void PasseggeroDetailPage_BindingContextChanged(object sender, EventArgs e)
        {
            // The factory runs once for each row the picker creates, so each row gets its own grid
            // and controls.
            var nationsTemplate = new DataTemplate(() =>
            {
                //grid
                var grid = new Grid();
                grid.Padding = new Thickness(20,5,20,5);
                grid.ColumnSpacing = 0;
                // The Auto column takes the image's requested 50 width. The two star columns split
                // what remains 0.2 to 0.4, so with 300 left over, the dial code gets 100 and the
                // name gets 200.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("0.2*") });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("0.4*") });

                //img
                var img = new FFImageLoading.Svg.Forms.SvgCachedImage();
                Grid.SetColumn(img, 0);
                img.HeightRequest = 30;
                img.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("svg"));
                img.WidthRequest = 50;
                grid.Children.Add(img);

                //prefix
                var prefix = new Label();
                Grid.SetColumn(prefix, 1);
                prefix.Padding = new Thickness(15, 0, 0, 0);
                prefix.FontFamily = "Montserrat";
                prefix.SetBinding(Label.TextProperty, new Binding("dial_code"));
                prefix.TextColor = Color.Black;
                // Falls back to Start if the converter does not return a TextAlignment.
                prefix.VerticalTextAlignment = new TextAlignmentConverter().ConvertFromInvariantString("Center") is TextAlignment a ? a : TextAlignment.Start;
                grid.Children.Add(prefix);

                //entry
                var entry = new Label();
                Grid.SetColumn(entry, 2);
                entry.Padding = new Thickness(0);
                entry.FontFamily = "Montserrat";
                // A dynamic resource, so the size follows any runtime change to "rcm_Font14".
                entry.SetDynamicResource(Label.FontSizeProperty, "rcm_Font14");
                entry.LineBreakMode = LineBreakMode.WordWrap;
                entry.SetBinding(Label.TextProperty, new Binding("name"));
                entry.TextColor = Color.Black;
                entry.VerticalTextAlignment = new TextAlignmentConverter().ConvertFromInvariantString("Center") is TextAlignment a1 ? a1 : TextAlignment.Start;
                grid.Children.Add(entry);

                return grid;
            });

            // Replaces any template set earlier, including one from a previous binding context.
            picker.ItemTemplate = nationsTemplate;
        }
    }

}
