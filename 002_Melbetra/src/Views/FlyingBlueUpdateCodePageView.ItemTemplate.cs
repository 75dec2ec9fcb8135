/*
 * Builds, in code, the list cell for one update-code entry: a horizontal row with the credited
 * points on the left and the send date text on the right. Both labels share the font, the dynamic
 * size resource and a primary color, which is looked up first in the page's resources and then in
 * the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    public partial class FlyingBlueUpdateCodePageView : ViewPage
    {
        private ViewCell LoadUpdateCodeItemTemplate()
        {
            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(5.0)
            };

            var pointsLabel = new Label
            {
                FontFamily = "Montserrat"
            };
            pointsLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font16");
            pointsLabel.TextColor = FindColorResource("Primary");
            // The translated text becomes a String.Format pattern for the bound points, so the
            // number appears only where that text holds a {0} placeholder.
            var pointsFormat = (string)((IMarkupExtension)new TranslateExtension { Text = "FlyingBlueMigliaAccumulate" }).ProvideValue(null);
            pointsLabel.SetBinding(Label.TextProperty, new Binding("PuntiAccreditati") { StringFormat = pointsFormat });
            pointsLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            stackLayout.Children.Add(pointsLabel);

            var sendDateLabel = new Label
            {
                FontFamily = "Montserrat"
            };
            sendDateLabel.SetDynamicResource(Label.FontSizeProperty, "rcm_Font16");
            sendDateLabel.TextColor = FindColorResource("Primary");
            sendDateLabel.SetBinding(Label.TextProperty, new Binding("DataInvioText"));
            // The points label's StartAndExpand takes the spare width, which pushes this label to
            // the row's right end.
            sendDateLabel.HorizontalOptions = LayoutOptions.End;
            stackLayout.Children.Add(sendDateLabel);

            var viewCell = new ViewCell
            {
                View = stackLayout
            };
            return viewCell;
        }

        private Color FindColorResource(string key)
        {
            // Page-level resources take precedence. The application fallback throws for a missing
            // key, and a non-Color value fails the cast.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Color)value;
            return (Color)Application.Current.Resources[key];
        }
    }
}
