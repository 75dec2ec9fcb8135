/*
 * Offers the service choices for the trip saved by the client-selection page. The constructor
 * reads the stored trip once and keeps it in CurrentViaggio. Picking a feature writes its
 * BookingMode into TD, saves the trip and pushes the where page. The passenger-list command also
 * saves the trip before it opens its modal.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Melbetra.Authentication;
using Melbetra.Models;
using Melbetra.Interfaces;
using Nostromo.Interfaces;
using Nostromo.Navigation;

namespace Melbetra.ViewModels
{
    public class BookingSelezioneServizioPageViewModel : BaseRegistrationViewModel
    {
        #region Attributes e Properties

        private List<Feature> features;

        public List<Feature> Features
        {
            get { return features; }
            set { this.RaiseAndSetIfChanged(ref features, value); }
        }

        /// <summary>
        /// Read once from ViaggioPersistence in the constructor. Changes to it reach storage only
        /// through the SaveViaggio calls below.
        /// </summary>
        private ViaggiModel CurrentViaggio;

        public string CurrentPasseggero { get; internal set; }

        #endregion Attributes e Properties

        public ICommand BackCommand { get; internal set; }
        public ICommand ListaPasseggeriCommand { get; internal set; }

        public BookingSelezioneServizioPageViewModel()
        {
            Title = Catalog.GetValue("BookingSelezionaServizioTitleText");
            TitleFirstLine = Catalog.GetValue("BookingSelezionaServizioFirstLineText");
            TitleSecondLine = Catalog.GetValue("BookingSelezionaServizioSecondLineText");

            BackCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await Navigator.PopAsync(true);
            });

            ListaPasseggeriCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await OpenPopUpPasseggeri();
            });

            CurrentViaggio = ViaggioPersistence.GetStoredViaggio();
            // Copies the passenger name once, so later changes to the stored trip do not update
            // this value.
            CurrentPasseggero = CurrentViaggio.Passeggero;
        }

        public override async Task Appearing()
        {
            await base.Appearing();


            // The list and its commands are rebuilt each time the page appears, and each feature's
            // command passes its own BookingMode to navigateToBooking.
            Features = new List<Feature>
            {
                new Feature("Transfer",
                    Catalog.GetValue("TransferTitle"),
                    Catalog.GetValue("TransferDescription"),
                    "transferlimo.svg",
                    true)
                {
                    Command = ReactiveCommand.CreateFromTask(() => { return  navigateToBooking(BookingMode.Transfer); }, null, null)
                },
                new Feature("Disposizione",
                    Catalog.GetValue("DisposizioneTitle"),
                    Catalog.GetValue("DisposizioneDescription"),
                    "dispolimo.svg",
                    true) {
                    Command = ReactiveCommand.CreateFromTask(() => { return  navigateToBooking(BookingMode.Disposizione); },null,null)
                },
            };
        }

        private async Task navigateToBooking(BookingMode bookingMode)
		{
            // TD takes the numeric value of the enum, which replaces the -1 set for a new trip.
            CurrentViaggio.TD = (int)bookingMode;
            ViaggioPersistence.SaveViaggio(CurrentViaggio);
            await Navigator.PushAsync(Nostromo.Build.ViewModel<BookingWherePageViewModel>(() => new BookingWherePageViewModel(bookingMode, false, null, true)), true);
        }

        public async Task OpenPopUpPasseggeri()
        {
            // Saving first lets the passenger-list page read the current trip from storage.
            ViaggioPersistence.SaveViaggio(CurrentViaggio);
            await Navigator.PushModalAsync(Nostromo.Build.ViewModel<ListaPasseggeriPageViewModel>(() => new ListaPasseggeriPageViewModel(true, true)), true);
        }
    }
}
