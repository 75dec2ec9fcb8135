/*
 * Shows the refill history. Appearing fetches refill records from the trips API service, keeps the
 * raw list, and maps it into display rows with formatted date, time, amount and litres.
 * NavigateToRifornimento resolves a row id against that kept list and opens the edit page with the
 * full record. The add command opens the same page empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Melbetra.Models;
using ReactiveUI;

namespace Melbetra.ViewModels
{
    public class RifornimentiListPageViewModel : BaseViewModel
    {
        private List<StoricoRifornimentiModel> rifornimenti;
        /// <summary>
        /// Raw records from the last Appearing. NavigateToRifornimento searches this list by id, so
        /// it must be loaded first.
        /// </summary>
        private List<RifornimentiCarburanteModel> rifornimentiSource;
        public List<StoricoRifornimentiModel> Rifornimenti
        {
            get { return rifornimenti; }
            set { this.RaiseAndSetIfChanged(ref rifornimenti, value); }
        }

        public ICommand NavigateToAddRifornimentoCommand { get; set; }

        public RifornimentiListPageViewModel()
        {
            Rifornimenti = new List<StoricoRifornimentiModel>();
            NavigateToAddRifornimentoCommand = ReactiveCommand.CreateFromTask(async () => await NavigateToAddRifornimento());
        }

        public override async Task Appearing()
        {
            await base.Appearing();

            rifornimentiSource = await ViaggiAPIService.GetRifornimentiCarburante(0, 150);
            Rifornimenti = buildStoricoRifornimentiFromModel(rifornimentiSource);
        }

        private List<StoricoRifornimentiModel> buildStoricoRifornimentiFromModel(List<RifornimentiCarburanteModel> rifornimentiModel)
        {
            // A null response yields a null Rifornimenti, replacing the empty list set in the
            // constructor.
            if (rifornimentiModel == null)
            {
                return null;
            }

            return rifornimentiModel.Select(rm => new StoricoRifornimentiModel()
            {
                Data = rm.Data.ToString("dd MMMM yyyy", System.Globalization.CultureInfo.CurrentCulture),
                Ora = rm.Ora.ToString("hh\\:mm", System.Globalization.CultureInfo.CurrentCulture),
                Importo = Math.Round(rm.Importo.Value, 2).ToString(),
                Litri = Math.Round(rm.Litri.Value, 2).ToString(),
                Id = rm.IDRifornimento
            }).ToList();
        }

        private async Task NavigateToAddRifornimento()
        {
            await Navigator.PushAsync(Nostromo.Build.ViewModel<AggiungiRifornimentoPageViewModel>(() => new AggiungiRifornimentoPageViewModel()));
        }

        public async Task NavigateToRifornimento(int idRiferimento)
        {
            // An id with no matching record leaves the page where it is.
            var rifornimento = rifornimentiSource.FirstOrDefault(r => r.IDRifornimento.Equals(idRiferimento));

            if (rifornimento != null)
            {
                await Navigator.PushAsync(Nostromo.Build.ViewModel<AggiungiRifornimentoPageViewModel>(() => new AggiungiRifornimentoPageViewModel(rifornimento)));
            }
        }
    }
}
