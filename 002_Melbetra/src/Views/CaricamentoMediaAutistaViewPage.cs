/*
 * Shows the page with no back button and a custom title view that takes the page's Title, then,
 * each time the page appears, binds the title view's icon tap to the view model's CloseCommand.
 */
using Melbetra.Components;
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(CaricamentoMediaAutistaPageViewModel))]
	public partial class CaricamentoMediaAutistaViewPage : ViewPage
	{
        CustomTitleView titleView;

		public CaricamentoMediaAutistaViewPage()
		{
			InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);


            titleView = new CustomTitleView()
            {
                Title = this.Title
            };

            NavigationPage.SetTitleView(this, titleView);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Requires the BindingContext to be a BaseViewModel; otherwise the as-cast yields null
            // and this line throws.
            titleView.IconTapCommand = (this.BindingContext as BaseViewModel).CloseCommand;
        }
    }
}
