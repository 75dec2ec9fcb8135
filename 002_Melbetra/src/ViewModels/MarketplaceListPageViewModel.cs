/*
 * Shows the shared marketplace trips for the current company, grouped by long date and limited to
 * trips dated today or later. The constructor fills the list from CacheService so cached rows
 * appear at once. Appearing fetches from ViaggiAPIService only when that list is empty, and
 * RefreshDataCommand forces a fetch. Each raw trip becomes a cell through buildAdminViaggioModel,
 * which calls setImportiCondivisi to choose the amounts shown. Selecting a row loads the full
 * trip, stores it in ViaggioPersistence and opens the detail page.
 */
using System;
using Acr.UserDialogs;
using GoogleApi;
using MvvmHelpers;
using Nostromo;
using Nostromo.Navigation;
using Nostromo.Services;
using Melbetra.Models;
using ReactiveUI;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Syncfusion.SfCalendar.XForms;
using Syncfusion.XForms.Buttons;
using System.Windows.Input;
using System.Globalization;

namespace Melbetra.ViewModels
{
    public class MarketplaceListPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Bound collection holding only cells that passed the date filter.
        /// </summary>
        private ObservableRangeCollection<MarketplaceCellModel> viaggiCondivisi;
        private bool isRefreshing;
        private int idAzienda;
        /// <summary>
        /// Unfiltered result of the last fetch; this raw list, not the cells, is what gets cached.
        /// </summary>
        private List<ViaggiCondivisiCellModel> sourceViaggiCondivisi;

        public ObservableRangeCollection<MarketplaceCellModel> ViaggiCondivisi
        {
            get => viaggiCondivisi;
            set => this.RaiseAndSetIfChanged(ref viaggiCondivisi, value);
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set => this.RaiseAndSetIfChanged(ref isRefreshing, value);
        }

        public ICommand NuovoViaggioCommand { get; set; }
        public ICommand RefreshDataCommand { get; set; }
        public ICommand NavigateToRiepilogoViaggioCommand { get; set; }
        public ICommand ManageNotificheCommand { get; set; }
        public List<PreventivoModel> Mezzi { get; private set; }

        public MarketplaceListPageViewModel()
        {
            RefreshDataCommand = ReactiveCommand.CreateFromTask(() => RefreshData());
            NavigateToRiepilogoViaggioCommand = ReactiveCommand.CreateFromTask<int>((itemId) => navigateToRiepilogoviaggio(itemId));
            // The item id passed to the command is ignored; notification settings always open for
            // idAzienda.
            ManageNotificheCommand = ReactiveCommand.CreateFromTask<int>((itemId) => NavigateToGestioneNotifiche());
            // Without a stored company, the id falls back to 1. That is also the id that later
            // routes details to the Prisalix endpoint.
            idAzienda = UserPersistence.GetStoredAzienda()?.Id ?? 1;
            IsRefreshing = false;

            // Usa la cache per mostrare subito i dati
            ViaggiCondivisi = new ObservableRangeCollection<MarketplaceCellModel>(
                CacheService.GetViaggiMarketplace()
                    .Select(v => buildAdminViaggioModel(v))
                    .Where(v => v.ComparerDate.Date >= DateTime.Now.Date));
        }

        public async override Task Appearing()
        {
            await base.Appearing();
            // A non-empty cached list skips the automatic fetch; a manual refresh still replaces
            // it.
            if (!ViaggiCondivisi.Any())
                await RefreshData();
        }

        private async Task RefreshData()
        {
            IsRefreshing = true;
            await Task.Delay(500);
            GetViaggiPerGiornoModel getViaggiModel = new GetViaggiPerGiornoModel
            {
                IDAzienda = idAzienda
            };
            sourceViaggiCondivisi = (await ViaggiAPIService.GetViaggiCondivisiCells(getViaggiModel)).ToList();
            // A null or empty result leaves the current rows and the cache untouched.
            if (sourceViaggiCondivisi?.Any() == true)
            {
                ViaggiCondivisi.Clear();
                // Rows are added in batches of ten with a 5 ms pause between batches, so the list
                // fills progressively rather than in one change.
                for (int i = 0; i < sourceViaggiCondivisi.Count; i += 10)
                {
                    int itemCount = 10;
                    // The last batch shrinks to what remains: with 23 trips, i = 20 gives 20 + 10
                    // ≥ 23, so itemCount = |20 − 23| = 3.
                    if (i + itemCount >= sourceViaggiCondivisi.Count)
                        itemCount = Math.Abs(i - sourceViaggiCondivisi.Count);
                    var smallCollection = sourceViaggiCondivisi.GetRange(i, itemCount);
                    // Past-dated trips are dropped per batch, so a batch can add fewer than ten
                    // rows.
                    ViaggiCondivisi.AddRange(smallCollection.Select(v => buildAdminViaggioModel(v)).Where(v => v.ComparerDate.Date >= DateTime.Now.Date), NotifyCollectionChangedAction.Add);
                    await Task.Delay(5);
                }

                // Salva in cache dopo il fetch riuscito
                CacheService.SaveViaggiMarketplace(sourceViaggiCondivisi);
            }
            IsRefreshing = false;
        }

        private MarketplaceCellModel buildAdminViaggioModel(ViaggiCondivisiCellModel viaggio)
        {
            // Picks the first culture whose name ends with the app language code, falling back to
            // the device culture; it formats DateGroupKey with the long-date pattern "D".
            var cultureInfo = CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault(c => c.Name.EndsWith(Catalog.GetLanguage())) ?? CultureInfo.CurrentCulture;
            try
            {
                // Dare takes Avere when that is non-blank and DareAvere otherwise.
                MarketplaceCellModel model = new MarketplaceCellModel
                {
                    Id = viaggio.IDViaggio,
                    StartAddress = viaggio.Partenza,
                    ArrivalAddress = viaggio.Destinazione,
                    Date = viaggio.FormatData,
                    Hour = viaggio.FormatOra,
                    Mezzo = MezziHelper.GetLabelForCategory(viaggio.Categoria, Catalog, true),
                    FullName = viaggio.Passeggero,
                    PassengersNumber = viaggio.NumeroPersone,
                    StatusString = viaggio.Stato,
                    Status = viaggio.Status,
                    DateGroupKey = viaggio.Data.ToString("D", cultureInfo),
                    ComparerDate = viaggio.Data,
                    Dare = !string.IsNullOrWhiteSpace(viaggio.Avere) ? viaggio.Avere : viaggio.DareAvere,
                    Commissione = viaggio.Commissione.ToString(),
                    Azienda = viaggio.Azienda ?? "",
                    IdAzienda = viaggio.iD_Azienda,
                    IconColor = IconColor,
                    ShowWarningIcon = !string.IsNullOrWhiteSpace(viaggio.Spieg_extra),
                    MetodoPagamento = viaggio.ModalitaPagamento
                };
                setImportiCondivisi(viaggio, model);
                return model;
            }
            catch (Exception)
            {
            }
            // Any exception while building the full cell is swallowed, and a reduced cell with
            // only addresses, date, hour and passenger is returned, with an empty vehicle label.
            return new MarketplaceCellModel()
            {
                Id = viaggio.IDViaggio,
                StartAddress = viaggio.Partenza,
                ArrivalAddress = viaggio.Destinazione,
                Date = viaggio.FormatData,
                Hour = viaggio.FormatOra,
                Mezzo = string.Empty,
                FullName = viaggio.Passeggero
            };
        }

        private void setImportiCondivisi(ViaggiCondivisiCellModel viaggio, MarketplaceCellModel cell)
        {
            // Direct payments show two amounts and other methods a single one; TD equal to 2
            // switches which fields feed them. All amounts use the "0.00" format, so 7.5 shows as
            // "7.50".
            if (isDirectPayment(viaggio.ModalitaPagamento))
            {
                cell.ShowOneLabelImportiCondivisi = false;
                if (viaggio.TD == 2)
                {
                    cell.FirstLabelImportiCondivisiText = $"{viaggio.Avere:0.00}";
                    cell.FirstLabelImportiCondivisiHint = Catalog.GetValue("DareHintText");
                    cell.LastLabelImportiCondivisiText = $"{viaggio.DareAvere:0.00}";
                    cell.LastLabelImportiCondivisiHint = Catalog.GetValue("AvereHintText");
                }
                else
                {
                    cell.FirstLabelImportiCondivisiText = $"{viaggio.Avere:0.00}";
                    cell.FirstLabelImportiCondivisiHint = Catalog.GetValue("DareHintText");
                    // Importo is rounded to two decimals before formatting.
                    cell.LastLabelImportiCondivisiText = $"{Math.Round(viaggio.Importo, 2):0.00}";
                    cell.LastLabelImportiCondivisiHint = Catalog.GetValue("DaIncassareHintText");
                }
            }
            else
            {
                cell.ShowOneLabelImportiCondivisi = true;
                if (viaggio.TD == 2)
                {
                    cell.SingleLabelImportiCondivisiText = $"{viaggio.DareAvere:0.00}";
                    cell.SingleLabelImportiCondivisiHint = Catalog.GetValue("AvereHintText");
                }
                else
                {
                    cell.SingleLabelImportiCondivisiText = $"{Math.Round(viaggio.Commissione, 2):0.00}";
                    cell.SingleLabelImportiCondivisiHint = Catalog.GetValue("PrezzoCollaboratoreHintText");
                }
            }
        }

        private bool isDirectPayment(string metodoPagamento)
        {
            // Comparisons are exact and case-sensitive, which is why both capitalizations of the
            // credit card label appear; any other method counts as not direct.
            return metodoPagamento.Equals("Contanti")
                || metodoPagamento.Equals("Carta di Credito")
                || metodoPagamento.Equals("Carta Di Credito")
                || metodoPagamento.Equals("PayPal");
        }

        private async Task navigateToRiepilogoviaggio(int idViaggio)
        {
            using (UserDialogs.Instance.Loading(string.Empty))
            {
                await Task.Delay(250);
                var viaggioItem = ViaggiCondivisi.FirstOrDefault(v => v.Id == idViaggio);
                ViaggiModel viaggio = null;
                // The cell's company id, compared as the string "1", selects which web service
                // call loads the trip.
                if (viaggioItem.IdAzienda == "1")
                    viaggio = await MelbetraWS.GetViaggioPrisalix(idViaggio);
                else
                    viaggio = await MelbetraWS.GetViaggioCondiviso(idViaggio);

                // A null trip ends the action with only the loading overlay closing.
                if (viaggio != null)
                {
                    // The trip is saved before the push because the detail view model is created
                    // without arguments.
                    ViaggioPersistence.SaveViaggio(viaggio);
                    await Navigator.PushAsync(Build.ViewModel<MarketplaceDetailPageViewModel>(() => new MarketplaceDetailPageViewModel()), true);
                }
            }
        }

        private async Task NavigateToGestioneNotifiche()
        {
            await Navigator.PushAsync(Build.ViewModel<GestioneNotificheAziendaPageViewModel>(() => new GestioneNotificheAziendaPageViewModel(idAzienda)), true);
        }
    }
}
