/*
 * Drives the page where a stored trip gets a registered driver and vehicle, or a typed occasional
 * driver name. The constructor reads the trip from local persistence. Each appearance wires
 * reactive subscriptions that keep the driver picker and the occasional-driver field mutually
 * exclusive. Only the first appearance loads drivers, vehicles and the Nexi payment record and
 * preselects the trip's current values. Saving writes the choices back into the trip, strips VAT,
 * converts the amount and sends it through ViaggioVM, then pops the page. Disappearing disposes
 * the subscriptions so the next appearance starts with none.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Collections.Generic;
using ReactiveUI;
using Nostromo;
using Nostromo.Interfaces;
using Nostromo.Navigation;
using Nostromo.Services;
using Nostromo.Factories;
using Melbetra.Models;
using Melbetra.Services;
using Acr.UserDialogs;

namespace Melbetra.ViewModels
{
	public class AssegnaAutistaPageViewModel : BaseRegistrationViewModel
	{
        public ICommand CleanAutistaCommand { get; set; }
        public ICommand CleanMezzoCommand { get; set; }
		public Melbetra.Interfaces.IMelbetraPaymentAPI PaymentAPIService { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand SaveENotificaCommand { get; set; }

        /// <summary>
        /// Filled by LoadAutisti and used both to preselect the trip's driver and as the source
        /// list for the search modal.
        /// </summary>
        private List<AutistiModel> Autisti { get; set; }
        /// <summary>
        /// Created for the stored trip's id and initialized on first appearance. It receives the
        /// edited trip and performs the server save.
        /// </summary>
        private ViaggioVM ViaggioViewModel { get; set; }

		AutistiModel _autista;
        public AutistiModel Autista
		{
            get { return _autista; }
			set { this.RaiseAndSetIfChanged(ref _autista, value); }
		}

		private List<MezziModel> Mezzi { get; set; }
		MezziModel _mezzo;
        public MezziModel Mezzo
		{
            get { return _mezzo; }
			set { this.RaiseAndSetIfChanged(ref _mezzo, value); }
		}

		NexiPagamentiViaggio _nexiRecord;
        public NexiPagamentiViaggio NexiRecord
		{
            get { return _nexiRecord; }
			set { this.RaiseAndSetIfChanged(ref _nexiRecord, value); }
		}

	    bool _isNexiPayment;
		public bool IsNexiPayment
		{
			get { return _isNexiPayment; }
			set { this.RaiseAndSetIfChanged(ref _isNexiPayment, value); }
		}

		bool _allowNexiTransaction;
        public bool AllowNexiTransaction
		{
			get { return _allowNexiTransaction; }
			set { this.RaiseAndSetIfChanged(ref _allowNexiTransaction, value); }
		}

		bool _saveAndNotify;
		public bool SaveAndNotify
		{
			get { return _saveAndNotify; }
			set { this.RaiseAndSetIfChanged(ref _saveAndNotify, value); }
		} 

        /// <summary>
        /// Unlike the other properties, this setter raises no change of its own. It mirrors the
        /// value into BottomButtonVisible.
        /// </summary>
        bool _showButtons;
        public bool ShowButtons
        {
            get { return _showButtons; }
            set {
                _showButtons = value;
                BottomButtonVisible = _showButtons;
            }
        }

		string autistaOccasionale;
        public string AutistaOccasionale
        {
            get => autistaOccasionale;
            set => this.RaiseAndSetIfChanged(ref autistaOccasionale, value);
        }

		bool showAutista;
		public bool ShowAutista
		{
            get => showAutista;
            set => this.RaiseAndSetIfChanged(ref showAutista, value);
		} 

		bool showAutistaOccasionale;
        public bool ShowAutistaOccasionale
        {
            get => showAutistaOccasionale;
            set => this.RaiseAndSetIfChanged(ref showAutistaOccasionale, value);
        }

		ViaggiModel CurrentViaggio { get; set; }
		string IdAzienda { get; set; }

		/// <summary>
		/// Guards the one-time loading and preselection so that returning from the search modals
		/// does not reset the user's picks.
		/// </summary>
		bool firstAppear = true;

		/// <summary>
		/// Both subscription tokens are recreated on every appearance and released in Disappearing.
		/// </summary>
		IDisposable tokenAutista;
		IDisposable tokenAutistaOccasionale;

		public AssegnaAutistaPageViewModel()
		{
			CurrentViaggio = ViaggioPersistence.GetStoredViaggio();
			ViaggioViewModel = new ViaggioVM(CurrentViaggio.IDViaggio);
            PaymentAPIService = (Melbetra.Interfaces.IMelbetraPaymentAPI)Container.Default.Resolve(typeof(Melbetra.Interfaces.IMelbetraPaymentAPI));
            CleanAutistaCommand = ReactiveUI.ReactiveCommand.Create(() => {
                Autista = null;
            });
            CleanMezzoCommand = ReactiveUI.ReactiveCommand.Create(() => {
                Mezzo = null;
            });
            // The bottom button always saves and sends, because it passes true, so
            // SaveInviaViaggioAdmin is used.
            NavigateNextCommand = ReactiveUI.ReactiveCommand.CreateFromTask(() => { return AssegnaViaggio(true); });
			ButtonAvantiText = Catalog.GetValue("ConfermaEInviaButtonSaveViaggioText");

			Title = Catalog.GetValue("AssegnaAutistaHeaderText");
			TitleFirstLine = Catalog.GetValue("AssegnaAutistaTitleText");
			TitleSecondLine = Catalog.GetValue("AssegnaAutistaFirstLineText");

			ShowAutista = true;
			ShowAutistaOccasionale = true;
		}

		public override async Task Appearing()
		{
			await base.Appearing();

            // WhenAnyValue also emits the current value at subscription. The occasional-driver
            // field is therefore hidden right away when a driver is already selected, and shown
            // again when the driver is cleared.
            tokenAutista = this.WhenAnyValue((AssegnaAutistaPageViewModel vm) => vm.Autista)
                               .Subscribe((AutistiModel autista) => {
                                   if (autista != null) {
                                       ShowAutistaOccasionale = false;
                                   }
                                   else {
                                       ShowAutistaOccasionale = true;
                                   }
                               });

			// A non-blank occasional name hides the registered-driver picker, and a blank one
			// shows it again. The flag is only written when it actually changes. The buttons
			// appear when both driver and vehicle are set, or when an occasional name is present.
			tokenAutistaOccasionale = this.WhenAnyValue((AssegnaAutistaPageViewModel vm) => vm.AutistaOccasionale)
                                          .Subscribe((string autistaOccasionale) => {
                                              if (!string.IsNullOrWhiteSpace(autistaOccasionale) && ShowAutista) {
                                                  ShowAutista = false;
                                              }
                                              else if (string.IsNullOrWhiteSpace(autistaOccasionale) && !ShowAutista) {
                                                  ShowAutista = true;
                                              }
                                              ShowButtons = (Mezzo != null && Autista != null) || !string.IsNullOrWhiteSpace(AutistaOccasionale);
                                          });

			// Falls back to the literal "1" when no company is stored. This id scopes the driver
			// and vehicle lists.
			IdAzienda = UserPersistence.GetStoredAzienda()?.Id.ToString() ?? "1";

			if (firstAppear)
			{
                // Loading order matters: both lists must be present before the stored ids below
                // are matched against them.
                await ViaggioViewModel.Initialize();

				await LoadAutisti();
				await LoadMezzi();

				// A null record means the trip has no Nexi payment, so the save skips the
				// driver-transaction call. A record whose AllowDriverTransaction is null is
				// treated as not allowed.
				NexiRecord = PaymentAPIService.CheckNexiPayment(CurrentViaggio.IDViaggio.ToString(), CurrentViaggio.ID_Azienda.ToString());

                if (NexiRecord != null)
				{
					IsNexiPayment = true;
                    if (NexiRecord.AllowDriverTransaction != null)
					{
                        AllowNexiTransaction = NexiRecord.AllowDriverTransaction.Value;
					}
					else
					{
                        AllowNexiTransaction = false;
					}
				}
				else
				{
					IsNexiPayment = false;
				}

				var autistaid = CurrentViaggio.ID_Autista;
				if (autistaid.HasValue)
				{
                    // FirstOrDefault yields null when the stored driver id is not in the company's
                    // list, so the old selection is recorded only when the driver is found.
                    Autista = Autisti.FirstOrDefault(a => a.IDAutista.Equals(autistaid));
                    if (Autista != null)
                    {
                        ViaggioViewModel.OldSelectedAutistaItem = new DropDownModule() { ID = Autista.IDAutista.ToString() };
                    }
				}

				// Unlike the driver, a vehicle id that is not in the list simply leaves Mezzo
				// null.
				var mezzoid = CurrentViaggio.ID_Mezzo;
				if (mezzoid.HasValue)
				{
					Mezzo = Mezzi.FirstOrDefault(m => m.IDMezzo.Equals(mezzoid));
				}

				AutistaOccasionale = CurrentViaggio.AutistaOccasionale;
                firstAppear = false;
                // Computed here because the subscriptions above ran before the preselection
                // finished.
                ShowButtons = (Mezzo != null && Autista != null) || !string.IsNullOrWhiteSpace(AutistaOccasionale);
            }
		}

        public async Task LoadAutisti()
        {
            Autisti = await AutistiAPIService.GetAllAutistiByAzienda(IdAzienda);
        }

        public async Task LoadMezzi()
        {
            Mezzi = await MezziAPIService.GetAllMezziByAzienda(IdAzienda);
        }

		/// <summary>
		/// Removes VAT from a VAT-inclusive price and defaults the rate to 10 when none is set. For
		/// example, 110 with no rate gives 110 * 100 / 110 = 100, and 122 at 22 gives 100.
		/// </summary>
		decimal scorporoIva(decimal price, decimal? vat)
		{
			decimal iva = vat.HasValue ? vat.Value : 10;
			return price * 100 / (100 + iva);
		}

		public async Task AssegnaViaggio(bool bInvia)
		{
			// The loading dialog stays up for the whole save, including the half-second delay
			// before any work starts.
			using (UserDialogs.Instance.Loading())
			{
				await Task.Delay(500);

				if (Autista != null)
				{
					CurrentViaggio.ID_Autista = Autista.IDAutista;
					CurrentViaggio.Autista = Autista.Intestazione;
				}
				else
				{
					CurrentViaggio.ID_Autista = null;
					CurrentViaggio.Autista = String.Empty;
				}

				if (Mezzo != null)
				{
					CurrentViaggio.ID_Mezzo = Mezzo.IDMezzo;
					CurrentViaggio.Mezzo = Mezzo.Intestazione;
				}
				else
				{
					CurrentViaggio.ID_Mezzo = null;
					CurrentViaggio.Mezzo = String.Empty;
				}

				// The occasional name is written only when it is non-blank. Clearing the field
				// therefore leaves the trip's previous value in place.
				if (!String.IsNullOrWhiteSpace(this.AutistaOccasionale))
				{
					CurrentViaggio.AutistaOccasionale = AutistaOccasionale;
				}

				// The local save happens before the VAT is stripped and the currency converted on
				// Importo. The converted trip is then handed to ViaggioViewModel for the server
				// call.
				ViaggioPersistence.SaveViaggio(CurrentViaggio);

				decimal prezzoOffertoNoVat = scorporoIva(CurrentViaggio.Importo.Value, CurrentViaggio.AliquotaIva);
				CurrentViaggio.Importo = Melbetra.Helpers.CurrencyHelper.CheckAndExchangeImportoEuro(prezzoOffertoNoVat, CurrentViaggio.ValutaRichiesta, CurrentViaggio.CambioValutaListino, CurrentViaggio.ValutaListino, CurrentViaggio.CambioValutaDaEuro);

				ViaggioViewModel.ViaggioItem = CurrentViaggio;

				if (bInvia)
				{
					await ViaggioViewModel.SaveInviaViaggioAdmin();
				}
				else
				{
					await ViaggioViewModel.SaveViaggioAdmin();
				}

				// NexiRecord is non-null whenever IsNexiPayment is true, since both are set
				// together on first appearance.
				if (IsNexiPayment)
				{
					PaymentAPIService.AllowNexiDriverTransaction(NexiRecord.ID.ToString(), AllowNexiTransaction);
				}

				UserDialogs.Instance.Toast(new ToastConfig(Catalog.GetValue("AssegnazioneViaggioSaved")));

				await PageNavigationExtensions.PopAsync(Navigator, true);
			}
		}

		public async Task SearchAutisti()
		{
			// Opens a single-selection modal over the loaded drivers, searchable by Intestazione
			// and keyed by IDAutista. The chosen item comes back through ConfirmAutista.
			var searchModel = Build.ViewModel(() => { return new SearchListPageViewModel(typeof(AutistiModel), Catalog.GetValue("AutistiSearchTitle"), Autisti.Cast<object>().ToList(), Melbetra.Models.SelectionMode.Single, this.ConfirmAutista, new List<string>() { "Intestazione" }, "IDAutista", "Intestazione", true); });
			await Navigator.PushModalAsync(searchModel);
		}

		private void ConfirmAutista(List<object> obj)
		{
			// An empty selection yields null, which clears the driver. So does an item that is not
			// an AutistiModel.
			var first = obj.FirstOrDefault();
			Autista = first as AutistiModel;
            ShowButtons = (Mezzo != null && Autista != null) || !string.IsNullOrWhiteSpace(AutistaOccasionale);
		}

		public async Task SearchMezzi()
		{
            var searchModel = Build.ViewModel(() => { return new SearchListPageViewModel(typeof(MezziModel), Catalog.GetValue("MezziSearchTitle"), Mezzi.Cast<object>().ToList(), Melbetra.Models.SelectionMode.Single, this.ConfirmMezzo, new List<string>() { "Intestazione" }, "IDMezzo", "Intestazione", true); });
			await Navigator.PushModalAsync(searchModel);
		}

		private void ConfirmMezzo(List<object> obj)
		{
			// Works the same way as ConfirmAutista: an empty selection clears the vehicle. Button
			// visibility is recomputed here because no subscription watches Mezzo.
			var first = obj.FirstOrDefault();
			Mezzo = first as MezziModel;
            ShowButtons = (Mezzo != null && Autista != null) || !string.IsNullOrWhiteSpace(AutistaOccasionale);
		}

		public override async Task Disappearing()
		{
			tokenAutista?.Dispose();
			tokenAutista = null;
			tokenAutistaOccasionale?.Dispose();
			tokenAutistaOccasionale = null;

			await base.Disappearing();
		}
	}
}
