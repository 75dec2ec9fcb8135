using Nostromo;
using Melbetra.ViewModels;

namespace Melbetra.Views
{
	[ViewFor(typeof(FlyingBlueUpdateCodePageViewModel))]
	public partial class FlyingBlueUpdateCodePageView : ViewPage
	{
		public FlyingBlueUpdateCodePageView()
		{
			// Builds the XAML layout; SummaryHeaderContainer stays null until this runs.
			InitializeComponent();
		}
	}
}
