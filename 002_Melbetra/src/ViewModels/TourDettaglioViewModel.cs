using System.Threading.Tasks;
using System.Windows.Input;
using Melbetra.Interfaces;
using Nostromo;
using Nostromo.Navigation;
using ReactiveUI;

namespace Melbetra.ViewModels
{
    /// <summary>
    /// One tour's web page with a button that books it: the booking starts in tour mode, from a
    /// new trip.
    /// </summary>
    public class TourDettaglioViewModel : BaseViewModel
    {
        /// <summary>
        /// The tour as the server gave it: Desc is the page's title and Link its web page.
        /// </summary>
        public TipoServizi Tour { get; }

        public ICommand NavigateNextCommand { get; set; }

        public TourDettaglioViewModel(TipoServizi tour)
        {
            Tour = tour;
            Title = tour.Desc;
            NavigateNextCommand = ReactiveCommand.CreateFromTask(NavigateToBooking);
        }

        private async Task NavigateToBooking()
        {
            // As the home page does for the other services, a booking starts from no stored trip.
            ViaggioPersistence.DeleteStoredViaggio();
            await Navigator.PushAsync(Build.ViewModel(() => new BookingWherePageViewModel(BookingMode.Tour, false, Tour)));
        }
    }
}
