/*
 * Lets the user set the commission, or the credit and debit fields, for the stored trip, then send
 * it either to the open marketplace filter page or to one directly chosen company. The constructor
 * reads the trip from ViaggioPersistence and asks the payment API whether the trip's payment mode
 * is direct; that answer picks which fields are shown. Appearing loads the list of direct
 * companies once. MarketplaceNext writes the edited values back into the trip and saves it before
 * navigating, because the next pages read the trip again from storage. The direct branch ends in
 * ConfirmAzienda, which opens the review page with Diretto set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Autofac;
using Melbetra.Interfaces;
using Nostromo;
using Nostromo.Interfaces;
using Nostromo.Navigation;
using Newtonsoft.Json;
using ReactiveUI;
using Xamarin.Forms;
namespace Melbetra.ViewModels
{
    public class MarketplacePricePageViewModel : BaseRegistrationViewModel
    {
        /// <summary>
        /// Chooses where MarketplaceNext goes after saving: Marketplace opens the filter page,
        /// Direct opens the company search.
        /// </summary>
        public enum MarketplaceChoice
        {
            Marketplace,
            Direct
        }

        public bool _directPayment;
        public bool _showAvere;
        public bool _showDare;
        public bool _showPrezzo;
        public string _commissione;
        public string _avere;
        public string _dare;
        public ICommand CleanAutista { get; set; }
        public ICommand CleanMezzo { get; set; }
        public ICommand MarketplaceCommand { get; set; }
        public ICommand AssegnaCommand { get; set; }
        public IMelbetraPaymentAPI PaymentAPIService { get; set; }
        private ViaggioVM ViaggioViewModel { get; set; }
        private ViaggiModel CurrentViaggio { get; set; }

        public bool DirectPayment
        {
            get
            {
                return _directPayment;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _directPayment, value);
            }
        }

        public bool ShowAvere
        {
            get
            {
                return _showAvere;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _showAvere, value);
            }
        }

        public bool ShowDare
        {
            get
            {
                return _showDare;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _showDare, value);
            }
        }

        public bool ShowPrezzo
        {
            get
            {
                return _showPrezzo;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _showPrezzo, value);
            }
        }

        public string Commissione
        {
            get
            {
                return _commissione;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _commissione, value);
            }
        }

        public string Avere
        {
            get
            {
                return _avere;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _avere, value);
            }
        }

        public string Dare
        {
            get
            {
                return _dare;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _dare, value);
            }
        }

        public decimal importoTotale;

        public decimal ImportoTotale
        {
            get
            {
                return importoTotale;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref importoTotale, value);
                // Every set also refreshes the display text, rounded to two decimal places, so
                // 33.3333 shows as € 33.33.
                ImportoTotaleText = $"€ {Math.Round(value, 2)}";
            }
        }

        public string importoTotaleText;

        public string ImportoTotaleText
        {
            get
            {
                return importoTotaleText;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref importoTotaleText, value);
            }
        }

        public string importo;

        public string Importo
        {
            get
            {
                return importo;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref importo, value);
            }
        }

        public string modalitaPagamento;

        public string ModalitaPagamento
        {
            get
            {
                return modalitaPagamento;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref modalitaPagamento, value);
            }
        }

        /// <summary>
        /// Companies offered in the direct search. It stays empty until Appearing gets a successful
        /// answer, and in that case the search shows nothing.
        /// </summary>
        private List<AziendaModel> Aziende = new List<AziendaModel>();

        /// <summary>
        /// Makes Appearing load data only the first time the page shows. Without it, returning from
        /// a pushed page would initialize and reload again.
        /// </summary>
        private bool firstAppear = true;

        public MarketplacePricePageViewModel()
        {
            // The trip must already be stored with Importo set, or the reads below throw.
            CurrentViaggio = ViaggioPersistence.GetStoredViaggio();
            PaymentAPIService = (IMelbetraPaymentAPI)Container.Default.Resolve(typeof(IMelbetraPaymentAPI));
            var res = PaymentAPIService.CheckDirect(CurrentViaggio.ModalitaPagamento);

            // Direct only when the call succeeded and its payload reads as true. A payload that is
            // not boolean text makes Boolean.Parse throw out of the constructor.
            DirectPayment = res?.success == true && res.payload != null && Boolean.Parse(res.payload.ToString());

            //Scorporo iva
            ImportoTotale = scorporoIva(CurrentViaggio.Importo.Value);
            // The same net amount formatted with two decimals. The # pattern drops a leading zero,
            // so 0.5 shows as € .50.
            Importo = string.Format(@"€ {0:#.00}", ImportoTotale);

            // Direct payment hides the price and shows the credit field, while non-direct shows
            // the price with the commission. In both cases the debit field shows only for trips
            // whose TD is 2.
            if (DirectPayment)
            {
                ShowPrezzo = false;
                ShowAvere = true;
                ShowDare = CurrentViaggio.TD == 2;
            }
            else
            {
                ShowPrezzo = true;
                ShowDare = CurrentViaggio.TD == 2;
            }

            ModalitaPagamento = CurrentViaggio.ModalitaPagamento;

            ViaggioViewModel = new ViaggioVM(CurrentViaggio.IDViaggio);
            
            // Existing values are copied in only when present, so a fresh trip leaves these fields
            // empty.
            if (CurrentViaggio.Commissione != null)
            {
                Commissione = CurrentViaggio.Commissione.ToString();
            }

            if (!string.IsNullOrEmpty(CurrentViaggio.Avere))
            {
                Avere = CurrentViaggio.Avere;
            }
            if (!string.IsNullOrEmpty(CurrentViaggio.DareAvere))
            {
                Dare = CurrentViaggio.DareAvere;
            }

            // The task of MarketplaceNext is the command's own task; MarketplaceNext shows its own
            // errors.
            MarketplaceCommand = ReactiveCommand.CreateFromTask(() => MarketplaceNext(MarketplaceChoice.Marketplace));
            AssegnaCommand = ReactiveCommand.CreateFromTask(() => MarketplaceNext(MarketplaceChoice.Direct));

            BottomButtonVisible = false;
            Title = Catalog.GetValue("MarketplaceHeaderText");
            TitleFirstLine = Catalog.GetValue("MarketplacePriceTitleText");
            TitleSecondLine = Catalog.GetValue("MarketplacePriceFirstLineText");

            // Close only pops this page, and nothing edited here is saved.
            CloseCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                Back();
                return;
            });
        }

        public override async Task Appearing()
        {
            await base.Appearing();

            if (firstAppear)
            {
                await ViaggioViewModel.Initialize();

                var utente = UserPersistence.GetStoredAzienda();
                // Falls back to company id 1 when no company is stored.
                int IdAzienda = utente?.Id ?? 1;

                var res = APIService.GetDirectAziende(IdAzienda);
                // On failure the list stays as it was. firstAppear is still cleared, so the load
                // is not retried.
                if (res.success == true)
                {
                    var aziende = JsonConvert.DeserializeObject<List<AziendaModel>>(res.payload.ToString());
                    Aziende = aziende.ToList();
                }
                firstAppear = false;
            }
        }

        public async Task SearchAziendeDirect()
        {
            // Opens a single-choice modal over Aziende that searches and shows by Nome and is
            // keyed by IDAzienda. The choice comes back through ConfirmAzienda.
            var model = Build.ViewModel<SearchListPageViewModel>(() =>
                            new SearchListPageViewModel(
                                typeof(AziendaModel),
                                Catalog.GetValue("AziendeSearchTitle"),
                                Aziende.Cast<object>().ToList(),
                                Melbetra.Models.SelectionMode.Single,
                                ConfirmAzienda,
                                new List<string>() { "Nome" },
                                "IDAzienda",
                                "Nome",
                                true));
            await Navigator.PushModalAsync(model);
        }

        private async void ConfirmAzienda(List<object> obj)
        {
            // The search list hands back plain objects, and each is cast back to AziendaModel.
            List<AziendaModel> elements = obj.ConvertAll(x => (AziendaModel)x);

            GetCollaboratoriModel gcm = new GetCollaboratoriModel();
            // Diretto tells the review page to assign the trip to the chosen company instead of
            // sharing it with filter criteria.
            gcm.Diretto = true;

            await Navigator.PushAsync(Build.ViewModel<MarketplaceReviewPageViewModel>(() =>
                new MarketplaceReviewPageViewModel(elements, gcm))
            );
            return;
        }

        private async void Back()
        {
            await Navigator.PopAsync(true);
        }

        private decimal scorporoIva(decimal price)
        {
            // Multiplies by 100 and divides by 110, so 110.00 becomes 100.00 and 55.00 becomes
            // 50.00.
            return price * 100 / ((100 + 10));
        }

        public async Task MarketplaceNext(MarketplaceChoice choice)
        {
            try
            {
                // The loading dialog stays up until the using block ends, covering both the save
                // and the navigation.
                using(UserDialogs.Instance.Loading("", null, null, true, null))
                {
                    await Task.Delay(500);
                    // Non-direct trips take the commission, plus the debit only when it is shown.
                    // Direct trips take credit and debit, with empty text stored as null.
                    if (!DirectPayment)
                    {
                        // Commas are treated as decimal points so "12,5" parses as 12.5; an empty or
                        // null Commissione throws here, and the catch below tells the user.
                        CurrentViaggio.Commissione = Decimal.Parse(Commissione.Replace(",","."), CultureInfo.InvariantCulture);
                        if (ShowDare)
                        {
                            CurrentViaggio.DareAvere = string.IsNullOrEmpty(Dare) ? null : Dare;
                        }
                    }
                    else
                    {
                        CurrentViaggio.Avere = string.IsNullOrEmpty(Avere) ? null : Avere;
                        CurrentViaggio.DareAvere = string.IsNullOrEmpty(Dare) ? null : Dare;
                    }
                    // Saved before navigating because the following pages rebuild the trip from
                    // storage rather than receiving it.
                    ViaggioPersistence.SaveViaggio(CurrentViaggio);
                    if (choice == MarketplaceChoice.Direct)
                    {
                        await SearchAziendeDirect();
                    }
                    else
                    {
                        await Navigator.PushAsync(Build.ViewModel<MarketplaceFilterPageViewModel>(() => new MarketplaceFilterPageViewModel()));
                    }
                }
            }
            catch (Exception)
            {
                // Any failure in the block, such as a bad commission or a failed navigation, ends
                // here with one generic alert, and the user stays on the page.
                await UserDialogs.Instance.AlertAsync(Catalog.GetValue("MarketplaceErrorSecondlineText"), Catalog.GetValue("MarketplaceErrorText"));
            }
        }
    }
}
