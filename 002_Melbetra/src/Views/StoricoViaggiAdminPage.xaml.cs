/*
 * Hides the navigation back button and shows a custom title view whose icon tap runs the bound
 * view model's close command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
[Nostromo.ViewFor(typeof(Melbetra.ViewModels.StoricoViaggiAdminPageViewModel))]
public partial class StoricoViaggiAdminPage : ViewPage 
{
	private Melbetra.Components.CustomTitleView titleView;

	public StoricoViaggiAdminPage()
	{
		InitializeComponent();
		NavigationPage.SetHasBackButton(this, false);
		// Title is copied once here, so later changes to the page's Title do not reach the title
		// view.
		titleView = new Components.CustomTitleView { Title = this.Title };
		NavigationPage.SetTitleView(this, titleView);
	}

	protected override void OnAppearing ()
	{
		base.OnAppearing ();
		// This is reassigned on every appearance, and BindingContext must be a BaseViewModel by
		// then.
		titleView.IconTapCommand = (BindingContext as BaseViewModel).CloseCommand;
	}
}
}
