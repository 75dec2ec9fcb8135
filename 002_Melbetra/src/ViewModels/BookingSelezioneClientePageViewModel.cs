/*
 * Lets the user pick an existing client, and optionally one of its associated clients, or type in
 * a new one, then records that choice in the stored trip and moves on. On first appearance it
 * loads the company's clients. Picks made in the modal search lists set SelectedCliente,
 * SelectedAssociato and the associate list, and these selections enable the next command. Both the
 * next path and the save-new-client path build a ViaggiModel through GetViaggio and pass it to
 * SaveViaggioAndNavigate. The editMode flag given to the constructor decides whether the stored
 * trip is updated and popped back to, or a new trip is created and the service page is pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Melbetra.Authentication;
using Melbetra.Interfaces;
using Melbetra.Models;
using Nostromo.Interfaces;
using Nostromo.Navigation;
using ReactiveUI;

namespace Melbetra.ViewModels
{
    public class BookingSelezioneClientePageViewModel : BaseRegistrationViewModel
    {
        #region Attributes e Properties

        /// <summary>
        /// Full client list for the company. It starts empty in the constructor, is replaced by the
        /// API result on first appearance, and every search and master lookup runs over it.
        /// </summary>
        private List<ClientiSearchModel> clienti;
        /// <summary>
        /// Clients whose IdClienteMaster equals the client passed to searchAssociati. cleanSearch
        /// sets it back to null.
        /// </summary>
        private List<ClientiSearchModel> associati;
        private ClientiSearchModel selectedCliente;
        private ClientiSearchModel selectedAssociato;

        /// <summary>
        /// Turned on by searchAssociati once at least one associate is found, and turned off only
        /// by cleanSearch.
        /// </summary>
        private bool showSearchAssociati;
        private bool showCleanIcon;
        private bool isSearchActive;

        private string ragioneSocialeCliente;
        private string telefonoCliente;
        private string emailCliente;

        public ClientiSearchModel SelectedCliente
		{
            get { return selectedCliente; }
            set { this.RaiseAndSetIfChanged(ref selectedCliente, value); }
        }
        public ClientiSearchModel SelectedAssociato
		{
			get { return selectedAssociato; }
			set { this.RaiseAndSetIfChanged(ref selectedAssociato, value); }
		}
        public bool ShowSearchAssociati
        {
            get { return showSearchAssociati; }
            set { this.RaiseAndSetIfChanged(ref showSearchAssociati, value); }
        }
        public bool ShowCleanIcon
        {
            get { return showCleanIcon; }
            set { this.RaiseAndSetIfChanged(ref showCleanIcon, value); }
        }
        public bool IsSearchActive
        {
            get { return isSearchActive; }
            set { this.RaiseAndSetIfChanged(ref isSearchActive, value); }
        }
        public string RagioneSocialeCliente
        {
            get { return ragioneSocialeCliente; }
            set { this.RaiseAndSetIfChanged(ref ragioneSocialeCliente, value); }
        }
        public string TelefonoCliente
        {
            get { return telefonoCliente; }
            set { this.RaiseAndSetIfChanged(ref telefonoCliente, value); }
        }
        public string EmailCliente
        {
            get { return emailCliente; }
            set { this.RaiseAndSetIfChanged(ref emailCliente, value); }
        }

        public ICommand CleanClienteCommand;

        public ICommand SalvaClienteEProseguiCommand { get; set; }

        /// <summary>
        /// True when an already stored trip is being changed rather than a new one created.
        /// </summary>
        private bool editMode;

        #endregion Attributes e Properties

        public BookingSelezioneClientePageViewModel(bool editMode = false)
        {
            this.editMode = editMode;

            Title = Catalog.GetValue("BookingSelezionaClienteTitleText");
            TitleFirstLine = Catalog.GetValue("BookingSelezionaClienteFirstLineText");
            TitleSecondLine = Catalog.GetValue("BookingSelezionaClienteSecondLineText");
            ButtonAvantiText = Catalog.GetValue("ButtonAvantiText");

            // Enabled whenever at least one selection is set. For example, cliente null with
            // associato set gives true, and both null gives false.
            NavigateNextCommand = ReactiveCommand.CreateFromTask(() => navigateNext(),
                this.WhenAnyValue(v => v.SelectedCliente, v => v.SelectedAssociato, (cliente, associato) =>
				{
                    return (cliente, associato);
				})
                .Select(x => x.Item1 != null || x.Item2 != null));

            // Enabled when the business name is non-blank and at least one contact is given. For
            // example, ("Rossi", "", "a@b") gives true and ("Rossi", "", " ") gives false.
            SalvaClienteEProseguiCommand = ReactiveCommand.CreateFromTask(() => salvaClienteGoNext(),
                this.WhenAnyValue(v => v.RagioneSocialeCliente, v => v.TelefonoCliente, v => v.EmailCliente, (ragionesociale, telefono, email) =>
                {
                    return (ragionesociale, telefono, email);
                })
                .Select(x => !string.IsNullOrWhiteSpace(x.Item1) && (!string.IsNullOrWhiteSpace(x.Item2) || !string.IsNullOrWhiteSpace(x.Item3))));

            CleanClienteCommand = ReactiveCommand.Create(() => 
            {
                cleanSearch();
            });

            clienti = new List<ClientiSearchModel>();

            ShowCleanIcon = false;
        }
        /// <summary>
        /// Appearing runs again after returning from pushed pages and modals, so this flag keeps
        /// the API load and the edit-mode preselection to the first time only.
        /// </summary>
        private bool firstAppear = true;
        public override async Task Appearing()
        {
            await base.Appearing();

            if(firstAppear)
			{
                // When no company is stored, the id falls back to "1".
                var idAzienda = UserPersistence.GetStoredAzienda()?.Id.ToString() ?? "1";

                clienti = await ClientiAPIService.GetClientiByIdAzienda(idAzienda);

                // The search is activated only for a non-empty result, after a 500 ms pause.
                if(clienti != null && clienti.Any())
				{
                    await Task.Delay(500);
                    IsSearchActive = true;
                }

                //se stiamo modificando il viaggio imposto il cliente e l'eventuale associato
                firstAppear = false;
                if (editMode)
				{
                    var currentViaggio = ViaggioPersistence.GetStoredViaggio();
                    // Finds the trip's current client by matching IdCliente against the stored
                    // ID_Cliente. If there is no match, nothing is preselected.
                    var cliente = clienti.FirstOrDefault(c => c.IdCliente.Equals(currentViaggio.ID_Cliente));
                    if(cliente != null)
					{
                        // A client with a master is shown as an associate. Its master is looked up
                        // in clienti and goes into SelectedCliente.
                        if(cliente.IdClienteMaster.HasValue)
						{
                            var masterCliente = clienti.FirstOrDefault(c => c.IdCliente.Equals(cliente.IdClienteMaster));
                            this.SelectedCliente = masterCliente;
                            this.SelectedAssociato = cliente;
                            searchAssociati(cliente);
                        }
						else
						{
                            this.SelectedCliente = cliente;
                            searchAssociati(cliente);
						}
					}
				}
			}
        }

        /// <summary>
        /// Saves the typed client as a new lite record with IDCliente 0, using the stored company
        /// id or 1 as a fallback. It continues only when the service returns an id above zero.
        /// Otherwise the page stays as it is.
        /// </summary>
        private async Task salvaClienteGoNext()
        {
            var idAzienda = UserPersistence.GetStoredAzienda()?.Id ?? 1;

            var nuovoCliente = new InsertClienteLiteModel
            {
                IDCliente = 0,
                RagioneSociale = RagioneSocialeCliente,
                Cellulare = TelefonoCliente,
                Email = EmailCliente
            };

            int idCliente = await ClientiAPIService.InsertClienteLite(nuovoCliente, idAzienda);

            if (idCliente > 0)
            {
                var currentViaggio = GetViaggio(idCliente,
                    RagioneSocialeCliente,
                    TelefonoCliente,
                    EmailCliente);

                await SaveViaggioAndNavigate(currentViaggio);
            }
        }

        private async Task navigateNext()
        {
            // When an associate is selected, it takes precedence over the master client.
            var cliente = SelectedAssociato != null ? SelectedAssociato : SelectedCliente;

            var currentViaggio = GetViaggio(cliente.IdCliente,
                cliente.RagioneSociale,
                cliente.Cellulare,
                cliente.Email);

            await SaveViaggioAndNavigate(currentViaggio);
        }

        /// <summary>
        /// The trip is persisted before navigation, because the next page reads it back from
        /// ViaggioPersistence in its constructor. Edit mode returns to the previous page, and new
        /// bookings go on to service selection.
        /// </summary>
        private async Task SaveViaggioAndNavigate(ViaggiModel viaggio)
		{
            ViaggioPersistence.SaveViaggio(viaggio);

            if(editMode)
			{
                await Navigator.PopAsync(true);
            }
			else
			{
                await Navigator.PushAsync(Nostromo.Build.ViewModel<BookingSelezioneServizioPageViewModel>(() => new BookingSelezioneServizioPageViewModel()), true);
            }
		}

        /// <summary>
        /// In edit mode this changes the stored trip and updates only the contact phone, the
        /// contact email and the client id. Otherwise it fills a new trip's passenger and contact
        /// fields from the given values.
        /// </summary>
        private ViaggiModel GetViaggio(int idCliente,
            string ragioneSociale,
            string cellulare,
            string email)
		{
            //se non stiamo editando, viaggio nuovo. Il tipo di prestazione verrà settato nella pagina di prossima navigazione
            var currentViaggio = editMode ? ViaggioPersistence.GetStoredViaggio() : new ViaggiModel();
            Registration user = UserPersistence.GetStoredUser();
            // The company id comes from the stored user's idazienda string. int.Parse throws if
            // that string is not numeric.
            currentViaggio.ID_Azienda = int.Parse(user.idazienda);

            if (editMode)
			{
                currentViaggio.Telefono_Prenota = cellulare;
                currentViaggio.Email_Prenota = email;
                currentViaggio.ID_Cliente = idCliente;
            }
		else
			{
                currentViaggio.Passeggero = ragioneSociale;
                currentViaggio.CellularePasseggero = cellulare;
                currentViaggio.Email_Prenota = email;
                currentViaggio.Email_cliente = email;
                // The Cliente field receives the email value here.
                currentViaggio.Cliente = email;
                currentViaggio.Telefono_Prenota = cellulare;
                currentViaggio.ID_Cliente = idCliente;
                // TD -1 marks that no service has been chosen yet. The service page overwrites it
                // with the chosen BookingMode.
                currentViaggio.TD = -1;
            };

            return currentViaggio;
        }

        /// <summary>
        /// Opens a modal single-selection list over all clients, searchable by Descrizione and
        /// keyed by IdCliente. The picked item is returned to ConfirmClienti.
        /// </summary>
        public async Task SearchCliente()
        {
            await Navigator.PushModalAsync(Nostromo.Build.ViewModel<SearchListPageViewModel>(() =>
                {
                    return new SearchListPageViewModel(typeof(ClientiSearchModel),
                        Catalog.GetValue("ClientiSearchTitle"),
                        clienti.Cast<object>().ToList(),
                        SelectionMode.Single,
                        ConfirmClienti,
                        new List<string> { "Descrizione" },
                        "IdCliente",
                        "Descrizione",
                        true);
                }),
                true);
        }

        /// <summary>
        /// Same modal list as SearchCliente, but it shows only associati and reports the pick to
        /// ConfirmAssociati.
        /// </summary>
        public async Task SearchAssociato()
        {
            await Navigator.PushModalAsync(Nostromo.Build.ViewModel<SearchListPageViewModel>(() =>
            {
                return new SearchListPageViewModel(typeof(ClientiSearchModel),
                    Catalog.GetValue("ClientiSearchTitle"),
                    associati.Cast<object>().ToList(),
                    SelectionMode.Single,
                    ConfirmAssociati,
                    new List<string> { "Descrizione" },
                    "IdCliente",
                    "Descrizione",
                    true);
            }),
                true);
        }

        /// <summary>
        /// Only the first returned item is used. A client without a master becomes the selection
        /// and clears any associate. A client with a master is placed under its master, which is
        /// looked up in clienti.
        /// </summary>
        private void ConfirmClienti(List<object> obj)
        {
            var firstObj = obj.FirstOrDefault();
            var selected = firstObj as ClientiSearchModel;

            if(!selected.IdClienteMaster.HasValue)
			{
                SelectedCliente = selected;
                SelectedAssociato = null;
                searchAssociati(selected);
            }
			else
			{
                var masterCliente = clienti.FirstOrDefault(c => c.IdCliente.Equals(selected.IdClienteMaster));

                this.SelectedCliente = masterCliente;
                this.SelectedAssociato = selected;

                searchAssociati(selected);
            }

            ShowCleanIcon = true;
        }

        /// <summary>
        /// Looks for clients whose master is the given client. If none is found, associati and
        /// ShowSearchAssociati keep whatever values they already had.
        /// </summary>
        private void searchAssociati(ClientiSearchModel selected)
        {
            var masterAssociati = this.clienti.Where(c => c.IdClienteMaster.HasValue && c.IdClienteMaster.Equals(selected.IdCliente)).ToList();

            if (masterAssociati != null && masterAssociati.Any())
            {
                this.associati = masterAssociati;
                ShowSearchAssociati = true;
            }
        }

        /// <summary>
        /// Sets only the associate. The master selection is left as it is.
        /// </summary>
        private void ConfirmAssociati(List<object> obj)
        {
            var firstObj = obj.FirstOrDefault();
            var selected = firstObj as ClientiSearchModel;

            SelectedAssociato = selected;
        }

        /// <summary>
        /// Clearing both selections also disables NavigateNextCommand through its can-execute
        /// observable.
        /// </summary>
        private void cleanSearch()
        {
            SelectedCliente = null;
            SelectedAssociato = null;
            associati = null;
            ShowSearchAssociati = false;
            ShowCleanIcon = false;
        }
    }
}
