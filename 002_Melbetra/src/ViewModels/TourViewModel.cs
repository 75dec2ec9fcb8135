using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Nostromo;
using Nostromo.Navigation;
using ReactiveUI;

namespace Melbetra.ViewModels
{
    /// <summary>
    /// The company's tours, which the user can narrow to one departure city; a tapped tour opens
    /// its detail page.
    /// </summary>
    public class TourViewModel : BaseViewModel
    {
        /// <summary>
        /// Every tour from the server; ListTourCells is always derived from it by filtraTour.
        /// </summary>
        private List<TipoServizi> tours = new List<TipoServizi>();
        private List<CitiesPartenzaModel> citiesPartenza;
        private List<TourCellModel> listTourCells;

        public List<CitiesPartenzaModel> CitiesPartenza
        {
            get => citiesPartenza;
            set => this.RaiseAndSetIfChanged(ref citiesPartenza, value);
        }

        public List<TourCellModel> ListTourCells
        {
            get => listTourCells;
            set => this.RaiseAndSetIfChanged(ref listTourCells, value);
        }

        public TourViewModel()
        {
            Title = Catalog.GetValue("TourTitle");
        }

        public override async Task Appearing()
        {
            await base.Appearing();

            // Loaded once; coming back from a tour keeps the chosen city.
            if (ListTourCells != null)
                return;

            using (UserDialogs.Instance.Loading(""))
            {
                var user = UserPersistence.GetStoredUser();
                var idazienda = !string.IsNullOrEmpty(user?.idazienda) ? user.idazienda : UserPersistence.GetStoredAzienda()?.Id.ToString();
                var result = await MelbetraWS.GetTourPerAzienda(idazienda);
                tours = result?.Where(t => t.Eliminato != true).ToList() ?? new List<TipoServizi>();
            }

            CitiesPartenza = tours
                .Where(t => !string.IsNullOrWhiteSpace(t.Partenza))
                .Select(t => t.Partenza.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(c => c)
                .Select(c => new CitiesPartenzaModel { City = c })
                .ToList();
            filtraTour(string.Empty);
        }

        /// <summary>
        /// Shows the tours leaving from the city; an empty city shows them all.
        /// </summary>
        public void filtraTour(string city)
        {
            ListTourCells = tours
                .Where(t => string.IsNullOrEmpty(city) || string.Equals(t.Partenza?.Trim(), city, StringComparison.OrdinalIgnoreCase))
                .Select(t => new TourCellModel
                {
                    Id = t.Id,
                    IDTipoServizio = t.IDTipoServizio,
                    TipoServizio = t.TipoServizio,
                    Titolo = !string.IsNullOrEmpty(t.TipoServizio) ? t.TipoServizio : t.Name,
                    Descrizione = t.Descrizione,
                    Partenza = t.Partenza,
                    Provincia = t.Provincia,
                    Link = t.Link,
                    OpenTourDetail = ReactiveCommand.CreateFromTask(() => OpenTourDetail(t))
                })
                .ToList();
        }

        private async Task OpenTourDetail(TipoServizi tour)
        {
            await Navigator.PushAsync(Build.ViewModel(() => new TourDettaglioViewModel(tour)));
        }
    }
}
