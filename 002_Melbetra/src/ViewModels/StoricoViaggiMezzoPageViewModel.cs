/*
 * When the page appears, loads the concluded trips for the stored user's autista profile and shows
 * them newest first. Each API item is mapped into a display model with translated status text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Melbetra.Models;
using Nostromo;
using Xamarin.Forms;
using static Melbetra.ViaggiStatusHelper;

namespace Melbetra.ViewModels
{
    public class StoricoViaggiMezzoPageViewModel : BaseViewModel
    {
        private List<StoricoViaggioModel> viaggi;

        public List<StoricoViaggioModel> Viaggi
        {
            get => viaggi;
            set => this.RaiseAndSetIfChanged(ref viaggi, value);
        }

        public StoricoViaggiMezzoPageViewModel()
        {
            // Starting with an empty list gives bindings a non-null list before Appearing fills
            // it.
            Viaggi = new List<StoricoViaggioModel>();
        }

        public async override Task Appearing()
        {          
            await base.Appearing();

            using (UserDialogs.Instance.Loading(""))
            {
                var user = UserPersistence.GetStoredUser();

                // Only the autista profile of the stored user is sent to the API.
                var userProfile = user.autista;

                var listConcludedTravels = await ViaggiAPIService.GetViaggiConclusiMezzo(userProfile);

                // Sorting by Data happens before the projection. ToList runs inside the using
                // block, so the mapping finishes while the loading dialog is still shown, and the
                // new list raises a single change notification.
                Viaggi = listConcludedTravels.OrderByDescending(viaggio => viaggio.Data).Select(vc => BuildStoricoViaggioModel(vc))
                .ToList();
            }
        }

        /// <summary>
        /// StatusString is the trip's Stato run through Catalog. Status comes from
        /// GetStatusViaggio, and IconColor is copied from the IconColor member in scope.
        /// </summary>
        private StoricoViaggioModel BuildStoricoViaggioModel(ViaggiModel viaggio)
        {
            return new StoricoViaggioModel
            {
                Id = viaggio.IDViaggio,
                StartAddress = viaggio.Partenza,
                ArrivalAddress = viaggio.Destinazione,
                Date = viaggio.FormatData,
                Hour = viaggio.FormatOra,
                FullName = viaggio.Passeggero,
                PassengersNumber = viaggio.NumeroPersone,
                StatusString = Catalog.GetValue(viaggio.Stato),
                Status = GetStatusViaggio(viaggio),
                IconColor = IconColor
            };
        }
    }
}
