/*
 * Builds the data template for the menu list. Each time the list needs a row, the factory creates
 * a fresh cell: a title label and an icon image side by side in a horizontal stack, wrapped in a
 * padded content view with a themed background. A tap on the row goes to the page's
 * ViewCell_Tapped handler.
 */
using Melbetra.ViewModels;
using System;
using System.Collections.Generic;
using Autofac;
using Nostromo;

using Xamarin.Forms;
using Syncfusion.ListView.XForms;

namespace Melbetra.Views
{
    public partial class HomePage : MasterDetailPage
    {
        /// <summary>
        /// Builds one menu row per item: the title, with the icon to its right.
        /// </summary>
        private DataTemplate CreateMenuItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var titleLabel = new Label
                {
                    BackgroundColor = Color.Transparent,
                    FontFamily = "Montserrat",
                    VerticalOptions = LayoutOptions.EndAndExpand
                };
                // Dynamic resources follow runtime changes to these keys in the resource
                // dictionaries.
                titleLabel.SetDynamicResource(View.MarginProperty, "rcm_th_HomePageMenuHCellMargin");
                titleLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font18");
                // Binding paths are plain strings, so renaming Title, Icon or ShowIcon on the item
                // type breaks them without a compile error.
                titleLabel.SetBinding(Label.TextProperty, "Title");

                // The icon height is 20 on iOS, on Android and on "Windows".
                var iconImage = new Image
                {
                    HeightRequest = new OnPlatform<double>
                    {
                        Platforms =
                        {
                            new On { Platform = new List<string> { Device.iOS }, Value = 20d },
                            new On { Platform = new List<string> { Device.Android, "Windows" }, Value = 20d }
                        }
                    }
                };
                iconImage.SetBinding(Image.SourceProperty, "Icon");
                // When ShowIcon is false, the image is hidden and only the title shows in the row.
                iconImage.SetBinding(VisualElement.IsVisibleProperty, "ShowIcon");

                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                // Children of a horizontal stack are laid out in the order they are added, so
                // adding the title first keeps it to the left of the icon.
                row.Children.Add(titleLabel);
                row.Children.Add(iconImage);

                var container = new ContentView
                {
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = row
                };
                // The row background follows the "PrimaryDark" key, so it updates whenever that
                // resource changes.
                container.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryDark");

                var cell = new ViewCell
                {
                    View = container
                };
                // Every cell this factory creates subscribes to the same page handler, which
                // receives the tapped cell as the sender.
                cell.Tapped += ViewCell_Tapped;

                return cell;
            });
        }
    }
}
