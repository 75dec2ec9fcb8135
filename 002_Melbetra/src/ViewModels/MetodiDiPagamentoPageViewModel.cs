using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Melbetra.Helpers;
using Melbetra.Interfaces;
using Melbetra.Models;
using Nostromo;
using Nostromo.Navigation;
using ReactiveUI;

namespace Melbetra.ViewModels
{
    /// <summary>
    /// The user's payment methods: the cards (Nexi cards and the card stored with the payment
    /// data), which can be added and deleted, and the methods the company allows the customer.
    /// The chosen method is remembered. Opened from the booking summary it is also the last step
    /// of the booking: the chosen method, with cost centre and job code, goes on the stored trip,
    /// which is saved.
    /// </summary>
    public class MetodiDiPagamentoPageViewModel : BaseRegistrationViewModel
    {
        /// <summary>
        /// The trip's payment method text for a card, as ViaggioVM maps it to a card payment.
        /// </summary>
        private const string CartaDiCredito = "Carta Di Credito";

        /// <summary>
        /// The id of the card stored with the payment data, which is not a Nexi card.
        /// </summary>
        private const int StoredCardId = 0;

        private const double CardRowHeight = 80;

        private readonly decimal partnerPoints;
        private readonly bool isAdmin;
        private readonly IMelbetraPaymentAPI paymentAPI;

        private List<NexiPagamentiAppModel> pagamentiNexi = new List<NexiPagamentiAppModel>();
        private List<MetodoPagamentoModel> metodiDiPagamento = new List<MetodoPagamentoModel>();
        private List<string> centriDiCosto = new List<string>();
        private List<string> commesse = new List<string>();
        private int creditCardsNumber;
        private double nexiHeight;
        private bool isUtenteAziendale;
        private bool showCompanyMethods;
        private bool requestOtherPaymentOptionsVisible;
        private bool canRequestToAccessPaymentMethod;
        private bool buttonEnabled;
        private bool showCDC;
        private bool showCommessa;
        private string centroDiCosto;
        private string codiceCommessa;
        private MetodoPagamentoModel selectedMetodo;
        private NexiPagamentiAppModel selectedCard;

        /// <summary>
        /// True when the methods are only managed (from the menu or the profile): the page has a
        /// close icon and no next step.
        /// </summary>
        public bool ShowCloseIcon { get; }

        /// <summary>
        /// True when the page is the payment step of a new booking.
        /// </summary>
        public bool CanAdvanceToNextStep { get; }

        /// <summary>
        /// The customer manages cards; an admin booking for a customer does not.
        /// </summary>
        public bool ShowNexiPaymentsList { get; }

        /// <summary>
        /// An admin is offered to accept card payments with Nexi.
        /// </summary>
        public bool ShowNexiBanner { get; }

        public List<NexiPagamentiAppModel> PagamentiNexi
        {
            get => pagamentiNexi;
            set => this.RaiseAndSetIfChanged(ref pagamentiNexi, value);
        }

        public int CreditCardsNumber
        {
            get => creditCardsNumber;
            set => this.RaiseAndSetIfChanged(ref creditCardsNumber, value);
        }

        /// <summary>
        /// The height of the card list inside its expander.
        /// </summary>
        public double NexiHeight
        {
            get => nexiHeight;
            set => this.RaiseAndSetIfChanged(ref nexiHeight, value);
        }

        public List<MetodoPagamentoModel> MetodiDiPagamento
        {
            get => metodiDiPagamento;
            set => this.RaiseAndSetIfChanged(ref metodiDiPagamento, value);
        }

        public bool IsUtenteAziendale
        {
            get => isUtenteAziendale;
            set => this.RaiseAndSetIfChanged(ref isUtenteAziendale, value);
        }

        public bool ShowCompanyMethods
        {
            get => showCompanyMethods;
            set => this.RaiseAndSetIfChanged(ref showCompanyMethods, value);
        }

        /// <summary>
        /// A company user whose company allows no method yet.
        /// </summary>
        public bool RequestOtherPaymentOptionsVisible
        {
            get => requestOtherPaymentOptionsVisible;
            set => this.RaiseAndSetIfChanged(ref requestOtherPaymentOptionsVisible, value);
        }

        public bool CanRequestToAccessPaymentMethod
        {
            get => canRequestToAccessPaymentMethod;
            set => this.RaiseAndSetIfChanged(ref canRequestToAccessPaymentMethod, value);
        }

        /// <summary>
        /// The next step needs a chosen method.
        /// </summary>
        public bool ButtonEnabled
        {
            get => buttonEnabled;
            set => this.RaiseAndSetIfChanged(ref buttonEnabled, value);
        }

        /// <summary>
        /// The customer's cost centres and job codes, offered for a method billed to the company.
        /// </summary>
        public List<string> CentriDiCosto
        {
            get => centriDiCosto;
            set => this.RaiseAndSetIfChanged(ref centriDiCosto, value);
        }

        public List<string> Commesse
        {
            get => commesse;
            set => this.RaiseAndSetIfChanged(ref commesse, value);
        }

        public bool ShowCDC
        {
            get => showCDC;
            set => this.RaiseAndSetIfChanged(ref showCDC, value);
        }

        public bool ShowCommessa
        {
            get => showCommessa;
            set => this.RaiseAndSetIfChanged(ref showCommessa, value);
        }

        public string CentroDiCosto
        {
            get => centroDiCosto;
            set => this.RaiseAndSetIfChanged(ref centroDiCosto, value);
        }

        public string CodiceCommessa
        {
            get => codiceCommessa;
            set => this.RaiseAndSetIfChanged(ref codiceCommessa, value);
        }

        /// <summary>
        /// The labels of the cost centre and job code, as on the booking summary.
        /// </summary>
        public string EtichettaCentroDiCosto => Catalog.GetValue("BookingConfermaHintTextCdc");

        public string EtichettaCodiceCommessa => Catalog.GetValue("BookingConfermaHintTextCommessa");

        public ICommand AddCard { get; set; }
        public ICommand NavigateStep2Command { get; set; }
        public ICommand RefreshDataCommand { get; set; }
        public ICommand MetodoDiPagamentoSelezionatoCommand { get; set; }
        public ICommand MetodoDiPagamentoNexiSelezionatoCommand { get; set; }
        public ICommand GoToNexiPartnerPageCommand { get; set; }
        public ICommand CallForPaymentOptions { get; set; }
        public ICommand AskForAccessPaymentMethodCommand { get; set; }

        /// <summary>
        /// partnerPoints are the loyalty points of the trip being booked, shown once it is
        /// confirmed. manageOnly is true from the menu and the profile, false from the booking
        /// summary.
        /// </summary>
        public MetodiDiPagamentoPageViewModel(decimal partnerPoints, bool manageOnly, bool isAdmin = false)
        {
            this.partnerPoints = partnerPoints;
            this.isAdmin = isAdmin;
            ShowCloseIcon = manageOnly;
            CanAdvanceToNextStep = !manageOnly;
            ShowNexiPaymentsList = !isAdmin;
            ShowNexiBanner = isAdmin;
            paymentAPI = (IMelbetraPaymentAPI)Container.Default.Resolve(typeof(IMelbetraPaymentAPI));

            Title = Catalog.GetValue("PagamentoTitlePage");
            TitleSecondLine = Catalog.GetValue("MetodiDiPagamentoLabelText");
            // An admin goes on to the billing details; a customer confirms the booking here.
            ButtonAvantiText = Catalog.GetValue(isAdmin ? "ButtonAvantiText" : "ConfermaButtonSaveViaggioText");

            AddCard = ReactiveCommand.CreateFromTask(AddNewCard);
            NavigateStep2Command = ReactiveCommand.CreateFromTask(NavigateStep2);
            RefreshDataCommand = ReactiveCommand.CreateFromTask(RefreshData);
            MetodoDiPagamentoSelezionatoCommand = ReactiveCommand.Create<object>(item => SelectPaymentMethod(item as MetodoPagamentoModel));
            MetodoDiPagamentoNexiSelezionatoCommand = ReactiveCommand.Create<object>(item =>
            {
                if (item is NexiPagamentiAppModel card)
                    SelectNexiPayment(card.ID);
            });
            GoToNexiPartnerPageCommand = ReactiveCommand.Create(MakeCallToMelbetra);
            CallForPaymentOptions = ReactiveCommand.Create(MakeCallToMelbetra);
            AskForAccessPaymentMethodCommand = ReactiveCommand.CreateFromTask(AskForAccessPaymentMethod);
        }

        public override async Task Appearing()
        {
            await base.Appearing();

            // Reloaded on each appearance, so a card added on the card or Nexi page shows at once.
            await RefreshData();
        }

        private async Task RefreshData()
        {
            using (UserDialogs.Instance.Loading(""))
            {
                var user = UserPersistence.GetStoredUser();
                var viaggio = CanAdvanceToNextStep ? ViaggioPersistence.GetStoredViaggio() : null;
                var idCliente = isAdmin ? viaggio?.ID_Cliente ?? 0 : user?.cliente?.IDCliente ?? 0;
                IsUtenteAziendale = !isAdmin && user?.iscompany == true;

                // The methods the company allows: all of them for an admin, the customer's own
                // otherwise.
                var metodi = isAdmin ? await MelbetraWS.GetModPagamentoDD() : idCliente > 0 ? await MelbetraWS.GetModPagamentoClienteDD(idCliente) : null;
                MetodiDiPagamento = (metodi ?? Enumerable.Empty<DropDownModule>())
                    .Where(m => m.ID != "-1" && !string.IsNullOrEmpty(m.Desc))
                    .Select(m => new MetodoPagamentoModel { Id = m.ID, Description = m.Desc, IsPersonal = false, TranslatedDescription = Catalog.GetValue(m.Desc) })
                    .ToList();
                ShowCompanyMethods = MetodiDiPagamento.Any();
                RequestOtherPaymentOptionsVisible = IsUtenteAziendale && !MetodiDiPagamento.Any();
                CanRequestToAccessPaymentMethod = IsUtenteAziendale && !MetodiDiPagamento.Any();

                if (ShowNexiPaymentsList && user?.cliente != null)
                {
                    var cards = paymentAPI.GetNexiPayments(user.cliente.IDCliente, user.cliente.ID_Azienda)
                        .Select(c => NewCard(c.ID, c.NumeriCartaDiCredito, c.Scadenza, c.Circuito))
                        .ToList();
                    // The card stored with the payment data, if any, is one of the user's cards.
                    if (!string.IsNullOrEmpty(user.ccnumbers))
                    {
                        cards.Insert(0, NewCard(StoredCardId, "**** **** **** " + user.ccnumbers, string.Empty, string.Empty));
                    }
                    PagamentiNexi = cards;
                }
                CreditCardsNumber = PagamentiNexi.Count;
                NexiHeight = PagamentiNexi.Count * CardRowHeight;

                if (CanAdvanceToNextStep && !isAdmin && user?.cliente != null)
                {
                    CentriDiCosto = (await MelbetraWS.GetCdcClienteDD(user.cliente) ?? Enumerable.Empty<DropDownModule>()).Where(d => d.ID != "-1").Select(d => d.ID).ToList();
                    Commesse = (await MelbetraWS.GetCommesseClienteDD(user.cliente) ?? Enumerable.Empty<DropDownModule>()).Where(d => d.ID != "-1").Select(d => d.ID).ToList();
                    CentroDiCosto = CentroDiCosto ?? viaggio?.cdc;
                    CodiceCommessa = CodiceCommessa ?? viaggio?.Commessa;
                }

                RestoreSelection(viaggio);
            }
        }

        private NexiPagamentiAppModel NewCard(int id, string numeri, string scadenza, string circuito)
        {
            return new NexiPagamentiAppModel
            {
                ID = id,
                NumeriCartaDiCredito = numeri,
                Scadenza = scadenza,
                Circuito = circuito,
                DeleteCard = ReactiveCommand.CreateFromTask(() => DeleteCard(id))
            };
        }

        /// <summary>
        /// Selects again what was chosen on this page, else the trip's method, else the method
        /// remembered from last time.
        /// </summary>
        private void RestoreSelection(ViaggiModel viaggio)
        {
            var stored = UserPersistence.GetPayment();
            if (selectedCard != null && PagamentiNexi.Any(c => c.ID == selectedCard.ID))
            {
                SelectNexiPayment(selectedCard.ID);
            }
            else if (selectedMetodo != null && MetodiDiPagamento.Any(m => m.Id == selectedMetodo.Id))
            {
                SelectPaymentMethod(MetodiDiPagamento.First(m => m.Id == selectedMetodo.Id));
            }
            else if (!string.IsNullOrEmpty(viaggio?.ModalitaPagamento) && MetodiDiPagamento.Any(m => m.Description == viaggio.ModalitaPagamento))
            {
                SelectPaymentMethod(MetodiDiPagamento.First(m => m.Description == viaggio.ModalitaPagamento));
            }
            else if (stored?.IsPersonal == true && PagamentiNexi.Any(c => c.ID.ToString() == stored.Id))
            {
                SelectNexiPayment(int.Parse(stored.Id));
            }
            else if (stored != null && !stored.IsPersonal && MetodiDiPagamento.Any(m => m.Id == stored.Id))
            {
                SelectPaymentMethod(MetodiDiPagamento.First(m => m.Id == stored.Id));
            }
            else
            {
                selectedCard = null;
                selectedMetodo = null;
                ButtonEnabled = false;
                ShowCDC = ShowCommessa = false;
            }
        }

        /// <summary>
        /// Chooses one of the company's methods; the cards are deselected.
        /// </summary>
        public void SelectPaymentMethod(MetodoPagamentoModel metodo)
        {
            if (metodo == null)
                return;

            selectedCard = null;
            selectedMetodo = metodo;
            PagamentiNexi.ForEach(c => c.IsSelected = false);
            MetodiDiPagamento.ForEach(m => m.IsSelected = m.Id == metodo.Id);
            UserPersistence.SavePayment(metodo);
            ButtonEnabled = true;

            // Cost centre and job code apply to a method billed to the company, not to one paid
            // directly.
            var billed = CanAdvanceToNextStep && !isAdmin && !IsDirect(metodo.Description);
            ShowCDC = billed && CentriDiCosto.Any();
            ShowCommessa = billed && Commesse.Any();
        }

        /// <summary>
        /// Chooses one of the user's cards; the company's methods are deselected.
        /// </summary>
        public void SelectNexiPayment(int id)
        {
            var card = PagamentiNexi.FirstOrDefault(c => c.ID == id);
            if (card == null)
                return;

            selectedMetodo = null;
            selectedCard = card;
            MetodiDiPagamento.ForEach(m => m.IsSelected = false);
            PagamentiNexi.ForEach(c => c.IsSelected = c.ID == id);
            UserPersistence.SavePayment(new MetodoPagamentoModel { Id = id.ToString(), Description = CartaDiCredito, IsPersonal = true });
            ButtonEnabled = true;
            ShowCDC = ShowCommessa = false;
        }

        private bool IsDirect(string metodo)
        {
            var response = paymentAPI.CheckDirect(metodo);
            return response?.success == true && bool.TryParse(response.payload?.ToString(), out bool direct) && direct;
        }

        /// <summary>
        /// A new card is registered on the Nexi page when the company has its Nexi merchant data
        /// in the customer's configuration; otherwise it is entered in the card form.
        /// </summary>
        private async Task AddNewCard()
        {
            var user = UserPersistence.GetStoredUser();
            string alias = string.Empty;
            string macKey = string.Empty;
            try
            {
                alias = ConfigurationPersistence.GetConfigurationValue("NexiAlias");
                macKey = ConfigurationPersistence.GetConfigurationValue("NexiMacKey");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            if (!string.IsNullOrEmpty(alias) && !string.IsNullOrEmpty(macKey) && user?.cliente != null)
            {
                var progressivo = paymentAPI.GetNextProgressivoCliente(user.cliente.IDCliente, user.cliente.ID_Azienda);
                var url = NexiHelper.GetNexiUrl(user.cliente.IDCliente.ToString(), Catalog.GetLanguage().ToLower(), $"{user.cliente.IDCliente}_{progressivo}", alias, macKey);
                await Navigator.PushAsync(Build.ViewModel(() => new WebViewNexiWrapperPageViewModel(url)));
            }
            else
            {
                await Navigator.PushAsync(Build.ViewModel(() => new PaymentPageViewModel()));
            }
        }

        private async Task DeleteCard(int id)
        {
            bool answer = await UserDialogs.Instance.ConfirmAsync(Catalog.GetValue("AskDeleteCarta"), Catalog.GetValue("TitleExpanderCarteDiCredito"));
            if (!answer)
                return;

            PaymentResponse response;
            using (UserDialogs.Instance.Loading(""))
            {
                await Task.Delay(500);
                if (id == StoredCardId)
                {
                    var user = UserPersistence.GetStoredUser();
                    response = paymentAPI.ClearPaymentData(new PaymentRequest
                    {
                        token = user.lrm?.access_token,
                        clienteid = user.cliente.IDCliente.ToString(),
                        aziendaid = user.idazienda,
                        email = user.email
                    });
                    // The stored user carries the card's digits, so it is read again.
                    if (response?.success == true)
                        await Auth.Validate(false);
                }
                else
                {
                    response = paymentAPI.DeleteNexiCard(id);
                }
            }

            if (response?.success == true)
            {
                if (selectedCard?.ID == id)
                    selectedCard = null;
                await RefreshData();
            }
            else
            {
                await UserDialogs.Instance.AlertAsync(Catalog.GetValue(response?.message ?? "Something goes wrong"));
            }
        }

        private async Task AskForAccessPaymentMethod()
        {
            RegistrationResponse response;
            using (UserDialogs.Instance.Loading(""))
            {
                response = await APIService.RichiestaAssociazionePagamentiAziendali();
            }

            if (response?.success == true)
            {
                CanRequestToAccessPaymentMethod = false;
                UserDialogs.Instance.Toast(new ToastConfig(Catalog.GetValue("CompanyInvieremoQuandoAbilitato")));
            }
            else
            {
                await UserDialogs.Instance.AlertAsync(Catalog.GetValue(response?.message ?? "Something goes wrong"));
            }
        }

        /// <summary>
        /// Puts the chosen method on the stored trip. A customer's booking is then saved and
        /// confirmed; an admin goes on to the trip's billing details.
        /// </summary>
        private async Task NavigateStep2()
        {
            var viaggio = ViaggioPersistence.GetStoredViaggio();
            if (!CanAdvanceToNextStep || viaggio == null || (selectedMetodo == null && selectedCard == null))
                return;

            viaggio.ModalitaPagamento = selectedCard != null ? CartaDiCredito : selectedMetodo.Description;
            if (!isAdmin)
            {
                viaggio.cdc = ShowCDC ? CentroDiCosto : null;
                viaggio.Commessa = ShowCommessa ? CodiceCommessa : null;
            }
            ViaggioPersistence.SaveViaggio(viaggio);

            if (isAdmin)
            {
                ViaggioVM adminViaggioVM = new ViaggioVM();
                await adminViaggioVM.Initialize();
                await Navigator.PushAsync(Build.ViewModel(() => new DettagliFatturazioneAdminPageViewModel(adminViaggioVM, viaggio.ModalitaPagamento)));
                return;
            }

            bool result;
            using (UserDialogs.Instance.Loading("", null, null, true))
            {
                await Task.Delay(500);
                // As the booking summary saves a trip.
                ViaggioVM viaggiovm = new ViaggioVM();
                await viaggiovm.Initialize();
                viaggiovm.ViaggioItem = viaggio;
                if (selectedCard != null && selectedCard.ID != StoredCardId)
                {
                    viaggiovm.IdPagamentoNexi = selectedCard.ID;
                }
                result = await viaggiovm.SaveViaggioCliente(false);
            }

            if (result)
            {
                ViaggioPersistence.DeleteStoredViaggio();
                await Navigator.SetNewRootAsync(Build.ViewModel(() => new ViaggioConfermatoPageViewModel(partnerPoints)), true);
            }
            else
            {
                await Navigator.PushAsync(Build.ViewModel(() => new OopsPageViewModel(Catalog.GetValue("ViaggioSavedErrorFirstLabel"), Catalog.GetValue("ViaggioSavedErrorSecondLabel"), Catalog.GetValue("ButtonContattaciText"), MakeCallToMelbetra, false)));
            }
        }
    }
}
