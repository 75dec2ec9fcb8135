using Nostromo;
using Melbetra.ViewModels;

namespace Melbetra.Views
{
	[ViewFor(typeof(FlyingBlueUpdateCodePageViewModel))]
	public partial class FlyingBlueUpdateCodePageView : ViewPage
	{
		public FlyingBlueUpdateCodePageView()
		{
			// Builds the layout in code; its views do not exist until this runs.
			InitializeComponent();
		}
	}
}
