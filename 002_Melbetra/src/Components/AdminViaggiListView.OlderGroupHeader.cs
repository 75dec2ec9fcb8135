/*
 * Builds the header row for each group of a grouped list. The row is a horizontal strip holding a
 * bordered badge that shows the group's Count, a label for its Key, and an arrow icon that flips
 * while the group's IsExpand is true. All three bind to the group object the list assigns as the
 * row's binding context. Sizes and colours come from dynamic resources, so changing those resource
 * entries restyles headers already on screen.
 */
#pragma warning disable 1591

namespace Melbetra.Components {
    using FFImageLoading.Svg.Forms;
    using Melbetra.Effects;
    using Xamarin.Forms;
    
    
    public partial class AdminViaggiListView : global::Xamarin.Forms.ContentView {
        private sealed partial class GroupHeaderTemplate {
            internal object LoadDataTemplate() {
                // The ViewCell is the row object the list uses as a group header; its View is
                // assigned only after every child has been added.
                var headerCell = new ViewCell();

                var headerLayout = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Row height follows the resource entry, so every header shares one height that
                // can change without rebuilding the template.
                headerLayout.SetDynamicResource(VisualElement.HeightRequestProperty, "rcm_AdminViaggiListHeaderHeight");

                var countBadge = new Grid {
                    Margin = new Thickness(10, 0, 0, 0),
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center,
                    IsClippedToBounds = false
                };
                // The badge outline is drawn through BorderRadiusEffect's attached properties: a
                // transparent fill, a 2-unit Primary border and a 12-unit corner radius.
                countBadge.SetValue(BorderRadiusEffect.BackgroundColorProperty, Color.Transparent);
                countBadge.SetDynamicResource(BorderRadiusEffect.BorderColorProperty, "Primary");
                countBadge.SetValue(BorderRadiusEffect.BorderWidthProperty, 2d);
                countBadge.SetValue(BorderRadiusEffect.HasRoundedBordersProperty, true);
                countBadge.SetValue(BorderRadiusEffect.RadiusProperty, 12d);
                // Width and height read the same resource, so the badge stays square and the
                // radius rounds all four corners equally.
                countBadge.SetDynamicResource(VisualElement.HeightRequestProperty, "rcm_AdminViaggiListCountLabelHeight");
                countBadge.SetDynamicResource(VisualElement.WidthRequestProperty, "rcm_AdminViaggiListCountLabelHeight");

                var countLabel = new Label {
                    FontFamily = "MontserratBold",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                // The badge label shows the group's Count value.
                countLabel.SetBinding(Label.TextProperty, "Count");
                countLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font12");
                countLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
                countBadge.Children.Add(countLabel);
                headerLayout.Children.Add(countBadge);

                var keyLabel = new Label {
                    FontFamily = "Montserrat",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                // Key is the group's title text.
                keyLabel.SetBinding(Label.TextProperty, "Key");
                keyLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font20");
                keyLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
                headerLayout.Children.Add(keyLabel);

                // Rotation starts at 0, so the arrow points down while the group is collapsed; the
                // converter turns the file name into an ImageSource.
                var expandIcon = new SvgCachedImage {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Rotation = 0d,
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("angle_down.svg"),
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 10, 0)
                };
                expandIcon.SetDynamicResource(VisualElement.HeightRequestProperty, "rcm_AdminViaggiListIconSize");
                expandIcon.SetDynamicResource(VisualElement.WidthRequestProperty, "rcm_AdminViaggiListIconSize");

                // While IsExpand matches True the setter rotates the arrow 180 degrees to point
                // up; once it stops matching, the trigger undoes the setter and rotation returns
                // to 0.
                var expandedTrigger = new DataTrigger(typeof(SvgCachedImage)) {
                    Binding = new Binding("IsExpand"),
                    Value = "True"
                };
                expandedTrigger.Setters.Add(new Setter {
                    Property = VisualElement.RotationProperty,
                    Value = 180d
                });
                expandIcon.Triggers.Add(expandedTrigger);
                headerLayout.Children.Add(expandIcon);

                headerCell.View = headerLayout;
                return headerCell;
            }
        }
    }
}
