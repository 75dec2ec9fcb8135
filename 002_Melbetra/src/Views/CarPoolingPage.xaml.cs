/*
 * Builds the car-pooling page's navigation bar, replacing the plain title with a centred black
 * label and keeping the back button shown.
 */
using Nostromo;
using Melbetra.ViewModels;
using Xamarin.Forms;
using Autofac;

namespace Melbetra.Views
{
	[ViewFor(typeof(CarPoolingViewModel))]
    public partial class CarPoolingPage : ViewPage
    {
        public CarPoolingPage()
        {
            InitializeComponent();

            // The 65-unit right margin pulls the centred title left of the bar's middle.
            var customTitleView = new Label
            {
                Text = "CARPOOLING",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0,0,65,0),
                FontFamily = "Montserrat"
            };

            NavigationPage.SetTitleView(this, customTitleView);
            NavigationPage.SetHasBackButton(this, true);

        }

    }
}
