/*
 * Shows the trip and the companies picked on the previous step, then either confirms the offer or
 * abandons the whole flow. The constructor reloads the stored trip that the price page saved just
 * before, gives each chosen company a remove command and recomputes the net amount. Appearing
 * initializes the trip view model once and refreshes the user's company id every time. Conferma
 * clears driver and vehicle, converts the amount and saves the trip through ViaggioVM. It then
 * calls one of two web services depending on GcModel.Diretto: success pushes the confirmation
 * page, and a negative answer pushes the error page. Annulla, and removing the last company, both
 * return to the root page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Autofac;
using Melbetra.Authentication;
using Melbetra.Helpers;
using Melbetra.Interfaces;
using Nostromo;
using Nostromo.Interfaces;
using Nostromo.Navigation;
using ReactiveUI;
using Xamarin.Forms;

namespace Melbetra.ViewModels
{
    public class MarketplaceReviewPageViewModel : BaseRegistrationViewModel
    {
        public bool _directPayment;
        public decimal _commissione;
        public string _avere;
        public ICommand ConfermaCommand { get; set; }
        public ICommand AnnullaCommand { get; set; }
        public IMelbetraPaymentAPI PaymentAPIService { get; set; }
        private ViaggioVM ViaggioViewModel { get; set; }
        /// <summary>
        /// Carries the share criteria from the caller. Its Diretto flag decides which web service
        /// Conferma uses.
        /// </summary>
        private GetCollaboratoriModel GcModel { get; set; }
        public ViaggiModel CurrentViaggio { get; set; }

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

        public decimal Commissione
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
        /// The logged-in user's company as text. It is set in Appearing, so Conferma relies on
        /// Appearing having run before it parses this value.
        /// </summary>
        private string IdAzienda { get; set; }

        private bool firstAppear = true;

        List<AziendaModel> _aziendeScelte;
        public List<AziendaModel> AziendeScelte
        {
            get
            {
                return _aziendeScelte;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _aziendeScelte, value);
            }
        }

        public async Task RemoveAziendaFromList(string idazienda)
        {
            // Compares ids as text, so removing "7" from companies 3 and 7 leaves only 3. A new
            // list is built each time, so RaiseAndSetIfChanged sees a new reference and the view
            // refreshes.
            List<AziendaModel> newAziende = AziendeScelte.Where(a => !a.IDAzienda.ToString().Equals(idazienda)).ToList();
            if (newAziende != null && newAziende.Count > 0)
                AziendeScelte = newAziende;
            else
            {
                // With no company left there is nothing to send, so the flow is left through
                // Annulla.
                AziendeScelte = new List<AziendaModel>();
                await Annulla();
            }

        }
        public MarketplaceReviewPageViewModel(List<AziendaModel> aziendeScelte, GetCollaboratoriModel gcmodel)
        {
            CurrentViaggio = ViaggioPersistence.GetStoredViaggio();

            ViaggioViewModel = new ViaggioVM(CurrentViaggio.IDViaggio);
            // Records the trip's current driver for ViaggioVM, using "-1" when the trip has none.
            if (CurrentViaggio.ID_Autista != null)
            {
                ViaggioViewModel.OldSelectedAutistaItem = new DropDownModule() { ID = CurrentViaggio.ID_Autista.ToString() };
            }
            else
            {
                ViaggioViewModel.OldSelectedAutistaItem = new DropDownModule() { ID = "-1" };
            }

            foreach(var az in aziendeScelte)
            {
                // Each company's remove command captures its own az, so tapping it removes that
                // company only.
                az.RemoveAzienda = ReactiveCommand.CreateFromTask(() => RemoveAziendaFromList(az.IDAzienda.ToString()));
            }

            AziendeScelte = aziendeScelte;
            GcModel = gcmodel;

            

            Avere = CurrentViaggio.Avere;
            // Stays at 0 when the trip has no commission.
            if (CurrentViaggio.Commissione != null)
            {
                Commissione = CurrentViaggio.Commissione.Value;
            }

            PaymentAPIService = (IMelbetraPaymentAPI)Container.Default.Resolve(typeof(IMelbetraPaymentAPI));
            var res = PaymentAPIService.CheckDirect(CurrentViaggio.ModalitaPagamento);
            // Direct only when the call succeeded and its payload reads as true. Other payload
            // text makes Boolean.Parse throw out of the constructor.
            DirectPayment = res?.success == true && res.payload != null && Boolean.Parse(res.payload.ToString());

            // The same net amount the price page showed: 110.00 becomes 110.00 * 100 / 110 =
            // 100.00. Conferma sends this value.
            ImportoTotale = scorporoIva(CurrentViaggio.Importo.Value);
            Importo = string.Format(@"€ {0:#.00}", ImportoTotale);

            ModalitaPagamento = CurrentViaggio.ModalitaPagamento;

            ConfermaCommand = ReactiveCommand.CreateFromTask(() => Conferma());
            AnnullaCommand = ReactiveCommand.CreateFromTask(() => Annulla());

            BottomButtonVisible = false;
            Title = Catalog.GetValue("MarketplaceHeaderText");
            TitleFirstLine = Catalog.GetValue("MarketplaceReviewTitleText");
            TitleSecondLine = Catalog.GetValue("MarketplaceReviewSecondTitleText");
        }

        public override async Task Appearing()
        {
            await base.Appearing();
            var azienda = UserPersistence.GetStoredAzienda();
            // Refreshed on every appearance, and falls back to "1" when no company is stored.
            IdAzienda = $"{azienda?.Id ?? 1}";
            if (firstAppear)
            {
                await ViaggioViewModel.Initialize();
                firstAppear = false;
            }
        }

        private string GetAziendeScelteString()
        {
            string _aziendescelte = string.Empty;
            foreach (var azienda in AziendeScelte)
            {
                // Ids are joined with a trailing dash, so companies 3 and 7 give "3-7-", and an
                // empty list gives an empty string.
                _aziendescelte = _aziendescelte + azienda.IDAzienda + "-";
            }
            return _aziendescelte;
        }

        private decimal scorporoIva(decimal price)
        {
            return price * 100 / ((100 + 10));
        }

        public async Task Conferma()
        {
            using(UserDialogs.Instance.Loading("", null, null, true, null))
            {
                await Task.Delay(500);
                // The trip goes out with no driver or vehicle. These nulls reach both the local
                // store and the admin save below.
                CurrentViaggio.ID_Autista = null;
                CurrentViaggio.ID_Mezzo = null;
                CurrentViaggio.Autista = null;
                CurrentViaggio.Mezzo = null;
                ViaggioPersistence.SaveViaggio(CurrentViaggio);

                // ImportoTotale is the amount without VAT, worked out once when the page opened.
                CurrentViaggio.Importo = CurrencyHelper.CheckAndExchangeImportoEuro(ImportoTotale, CurrentViaggio.ValutaRichiesta, 
                    CurrentViaggio.CambioValutaListino, CurrentViaggio.ValutaListino, CurrentViaggio.CambioValutaDaEuro);

                // SaveViaggioAdmin works from ViaggioItem, so the trip carrying the converted
                // amount must be assigned first.
                ViaggioViewModel.ViaggioItem = CurrentViaggio;
                await ViaggioViewModel.SaveViaggioAdmin();

                // The direct path goes to a single company, while sharing sends the user's company
                // along with the filter criteria and every chosen id.
                if (GcModel.Diretto)
                {
                    // Use the Collabora Direct API
                    AssegnaCollaboraModel ac = new AssegnaCollaboraModel()
                    {
                        IDViaggio = CurrentViaggio.IDViaggio,
                        IDAzienda = AziendeScelte.FirstOrDefault().IDAzienda
                    };

                    var response = await MelbetraWS.AssegnaViaggioCollabora(ac);
                    // A failed HTTP status shows nothing here: the loading dialog closes and the
                    // user stays on this page.
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        // Only the exact body text true counts as success, and any other body
                        // shows the error page.
                        if (content == "true")
                        {
                            // Going home from this confirmation pops back to the root page.
                            await Navigator.PushAsync(Build.ViewModel<ConfermaPageViewModel>(() => new ConfermaPageViewModel
                            {
                                FirstLineText = Catalog.GetValue("MarketplaceOkFirstLineText"),
                                SecondLineText = Catalog.GetValue("MarketplaceOkSecondLineText"),
                                ButtonText = Catalog.GetValue("ButtonGoToHomeText"),
                                ReturnToHomeCommand = ReactiveCommand.CreateFromTask(() => Navigator.PopToRootAsync(true))
                            }));
                        }
                        else
                        {
                            var title = Catalog.GetValue("MarketplaceErrorText");
                            var subtitle = Catalog.GetValue("MarketplaceErrorSecondlineText");
                            await Navigator.PushAsync(Build.ViewModel<OopsPageViewModel>(() => new OopsPageViewModel(
                            title, subtitle, "")));
                        }
                    }
                }
                else
                {
                    string aziendeScelte = GetAziendeScelteString();

                    // Categories, languages and ratings from the criteria are each flattened into
                    // one string. Ratings go through Utils.Convert first.
                    var categorie = Utils.BuildConcatString(GcModel.Categorie);
                    var lingue = Utils.BuildConcatString(GcModel.Lingue);
                    var listVoti = Utils.Convert(GcModel.Voti);
                    var voti = Utils.BuildConcatString(listVoti);

                    // No vehicle filter is sent.
                    string mezzi = String.Empty;

                    // IDAzienda is the user's own company from Appearing, not a chosen one; the
                    // chosen companies travel in AziendeScelte.
                    CondividiViaggioModel cvm = new CondividiViaggioModel()
                    {
                        IDViaggio = CurrentViaggio.IDViaggio,
                        IDAzienda = int.Parse(IdAzienda),
                        IDMezzo = mezzi,
                        Categorie = categorie,
                        Lingue = lingue,
                        Voti = voti,
                        AziendeScelte = aziendeScelte
                    };

                    var response = await MelbetraWS.CondividiViaggio(cvm);

                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        // The body must be a JSON object whose ret value is exactly Ok. A body
                        // without a ret key makes the indexer throw out of Conferma.
                        Dictionary<string, object> responsejson = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(content);
                        if (responsejson["ret"].ToString().Equals("Ok"))
                        {
                            // Here going home replaces the navigation root with a sync page
                            // instead of popping.
                            await Navigator.PushAsync(Build.ViewModel<ConfermaPageViewModel>(() => new ConfermaPageViewModel
                            {
                                FirstLineText = Catalog.GetValue("MarketplaceOkFirstLineText"),
                                SecondLineText = Catalog.GetValue("MarketplaceOkSecondLineText"),
                                ButtonText = Catalog.GetValue("ButtonGoToHomeText"),
                                ReturnToHomeCommand = ReactiveCommand.CreateFromTask(() => Navigator.SetNewRootAsync(Build.ViewModel<SyncPageViewModel>(() => new SyncPageViewModel(false))))
                            }));
                        }
                        else
                        {
                            var title = Catalog.GetValue("MarketplaceErrorText");
                            var subtitle = Catalog.GetValue("MarketplaceErrorSecondlineText");
                            await Navigator.PushAsync(Build.ViewModel<OopsPageViewModel>(() => new OopsPageViewModel(
                            title, subtitle, "")));
                        }
                    }
                }
            }
        }

        public async Task Annulla()
        {
            using(UserDialogs.Instance.Loading("", null, null, true, null))
            {
                await Task.Delay(500);
                // Drops every page of the flow. Nothing here undoes the trip the price page
                // already saved locally.
                await Navigator.PopToRootAsync(true);
            }
        }
    }
}
