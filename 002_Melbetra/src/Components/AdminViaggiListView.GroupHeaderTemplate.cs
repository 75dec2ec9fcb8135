/*
 * Builds the group header row for the admin list as a DataTemplate whose factory creates a new
 * horizontal row each time it is invoked. The row holds a round bordered badge with the group's
 * item count, the group key as a title, and an arrow icon that turns upside down while the group
 * is expanded. Sizes, font sizes and colours come from dynamic resources, so they follow later
 * changes to those resource entries.
 */
using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Melbetra.Comparers;
using Melbetra.Effects;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
	public partial class AdminViaggiListView : ContentView
	{
		private static DataTemplate CreateGroupHeaderTemplate()
		{
			// The factory runs per header created, so no views are shared between group headers.
			return new DataTemplate(() =>
			{
				var header = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				header.SetDynamicResource(VisualElement.HeightRequestProperty, "rcm_AdminViaggiListHeaderHeight");

				var countBadge = new Grid
				{
					Margin = new Thickness(10, 0, 0, 0),
					Padding = new Thickness(0),
					VerticalOptions = LayoutOptions.Center,
					IsClippedToBounds = false
				};
				countBadge.SetValue(BorderRadiusEffect.BackgroundColorProperty, Color.Transparent);
				countBadge.SetDynamicResource(BorderRadiusEffect.BorderColorProperty, "Primary");
				countBadge.SetValue(BorderRadiusEffect.BorderWidthProperty, 2d);
				countBadge.SetValue(BorderRadiusEffect.HasRoundedBordersProperty, true);
				countBadge.SetValue(BorderRadiusEffect.RadiusProperty, 12d);
				// Height and width read the same resource, so the badge stays square around the
				// count.
				countBadge.SetDynamicResource(VisualElement.HeightRequestProperty, "rcm_AdminViaggiListCountLabelHeight");
				countBadge.SetDynamicResource(VisualElement.WidthRequestProperty, "rcm_AdminViaggiListCountLabelHeight");

				var countLabel = new Label
				{
					FontFamily = "MontserratBold",
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.CenterAndExpand
				};
				// Count and Key are binding paths resolved against each header's binding context,
				// not properties of this class.
				countLabel.SetBinding(Label.TextProperty, "Count");
				countLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font16");
				countLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
				countBadge.Children.Add(countLabel);
				header.Children.Add(countBadge);

				var keyLabel = new Label
				{
					FontFamily = "Montserrat",
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.StartAndExpand
				};
				keyLabel.SetBinding(Label.TextProperty, "Key");
				keyLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font20");
				keyLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
				header.Children.Add(keyLabel);

				var expandIcon = new SvgCachedImage
				{
					HorizontalOptions = LayoutOptions.EndAndExpand,
					Rotation = 0,
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(0, 0, 10, 0)
				};
				expandIcon.SetDynamicResource(VisualElement.HeightRequestProperty, "rcm_AdminViaggiListIconSize");
				expandIcon.SetDynamicResource(VisualElement.WidthRequestProperty, "rcm_AdminViaggiListIconSize");
				// The converter turns the file name into an image source, the same conversion XAML
				// applies to a Source string.
				expandIcon.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("angle_down.svg"));

				// While IsExpand matches the trigger value, the rotation becomes 180; once it
				// stops matching, the trigger restores the rotation of 0 set above.
				var expandedTrigger = new DataTrigger(typeof(SvgCachedImage))
				{
					Binding = new Binding("IsExpand"),
					Value = "True"
				};
				expandedTrigger.Setters.Add(new Setter
				{
					Property = VisualElement.RotationProperty,
					Value = 180d
				});
				expandIcon.Triggers.Add(expandedTrigger);
				header.Children.Add(expandIcon);

				// The header row is wrapped in a ViewCell to serve as the template's cell.
				return new ViewCell { View = header };
			});
		}
	}
}
