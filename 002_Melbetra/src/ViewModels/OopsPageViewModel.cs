/*
 * Backs an error page showing two title lines and an optional bottom button that runs a
 * caller-supplied action. While the page is loaded or visible, a five-second timer checks
 * connectivity, and on an offline page a regained connection triggers auth validation and then
 * pops the page. Load and Appearing start the timer only if none is running, and Disappearing
 * stops it.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Nostromo;
using Nostromo.Navigation;
using ReactiveUI;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Melbetra.ViewModels
{
	public class OopsPageViewModel : BaseViewModel
	{
		public string TitleFirstLine { get; set; }
		public string TitleSecondLine { get; set; }
		public string ButtonAvantiText { get; set; }
		public bool BottomButtonVisible { get; set; }
		public ICommand NavigateNextCommand { get; set; }
		public bool IsOfflinePage;

		public OopsPageViewModel(string title, string subtitle, string buttonlabel = "", Action buttonfunc = null, bool isofflinepage = false)
		{
			IsOfflinePage = isofflinepage;
			TitleFirstLine = title;
			TitleSecondLine = subtitle;
			ButtonAvantiText = buttonlabel;
			// The button is shown and a command created only when an action is passed; otherwise
			// NavigateNextCommand stays null.
			if (buttonfunc != null)
			{
				BottomButtonVisible = true;
				NavigateNextCommand = ReactiveCommand.Create(buttonfunc);
			}
			else
			{
				BottomButtonVisible = false;
			}
		}

		// Implement watching and refreshing on appearing, pausing when leaving
		IDisposable disp;

		public override Task Appearing()
		{
			// The ?? stops a second timer from starting when Load has already run.
			disp = disp ?? startWatching();
			return base.Appearing();
		}

		public override Task Disappearing()
		{
			disp?.Dispose();
			// Clearing the field lets the next Appearing start a new timer.
			disp = null;
			return base.Disappearing();
		}

		IDisposable startWatching()
		{
			// Every 5 seconds...
			return Observable.Interval(TimeSpan.FromSeconds(5))
				// ...start on the main UI thread...
				.ObserveOn(RxApp.MainThreadScheduler).Subscribe(async e =>
				{
					// Refresh if connected and offline page
					if (IsOfflinePage && Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
					{
						// Validation completes before the page is popped.
						await Auth.Validate(false);
						await Navigator.PopAsync(true);
					}
				});
		}

		public override void Load()
		{
			base.Load();
			disp = disp ?? startWatching();
		}
	}
}
