/*
 * Drives the trip summary page, and its behaviour depends on the RiepilogoViaggioMode passed in
 * (RiepilogoEConferma, RiepilogoEConfermaAdmin, RiepilogoCliente, RiepilogoAutista or
 * RiepilogoAdmin). The trip is read from ViaggioPersistence into CurrentViaggio. ViaggioTemp keeps
 * the copy the page started with, so CheckChanges and ViaggioModified can spot edits made on the
 * pages pushed from here, which write the trip back to storage. LoadViaggioInfo fills the bound
 * properties and runs from the constructor, from Appearing and after a client save. Appearing then
 * adds network-backed sections such as credit, driver contact and receipt options. Save paths
 * convert the amount, store the trip and hand it to ViaggioVM.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Melbetra.Interfaces;
using Melbetra.Models;
using ReactiveUI;
using Acr.UserDialogs;
using Melbetra.Services;
using RalneTra.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Nostromo;
using Nostromo.Interfaces;
using Autofac;
using Melbetra.Helpers;
using GoogleApi.Entities.Maps.Geocoding;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using System.Text.RegularExpressions;
using Melbetra.Authentication;
using IPageViewModel = Nostromo.Interfaces.IPageViewModel;

namespace Melbetra.ViewModels
{
	/// <summary>
	/// Bindable state for one trip summary. Most setters go through RaiseAndSetIfChanged, so the
	/// view is notified only when a value actually changes. Plain auto-properties such as Tipo or
	/// ShowMappa raise no notification, so the view sees them only if they are set before binding
	/// reads them.
	/// </summary>
	public class BookingConfermaViewModel : BaseViewModel
    {
        #region BINDABLE_PROPERTIES
        private string partenza;
        private string arrivo;
        private string disposizione;
        private string data;
        private string ora;
        private string descrizioneMezzo;
        private string mezzoModello;
        private string mezzoTarga;
        private string importo;
        private string modalitaPagamento;
        private string mapUrl;
        private string telefono;
        private ICommand openAziendaInfoCommand;
        private ICommand phoneToCommand;
        private string passeggero;
        private string cliente;
        private string emailPasseggero;
        private string cellularePasseggero;
        private string numeroPersone;
        private string numeroBagagliStiva;
        private string numeroBagagliMano;
        private string distanza;
        private string tempo;
        private string note;
        private string numeroTrenoVolo;
        private ViaggiStatus status;
        private HtmlWebViewSource htmlDescrizioneViaggio;
        private HtmlWebViewSource htmlNumVolo;
        private string stato;
        private string buttonAutistaText;
        private bool showUpdateButton;
        private bool showReportButton;
        private bool viaggioCondiviso;
        private bool showProntoDaFatturare;
        private bool showFatturato;
        private bool ricevuto;
        private bool trasferito;
        private bool showCondividi;
        private bool daAccettare;
        private bool showNexiPayment;
        private bool showMezzo;
        private bool showCartello;
        private bool showTotale;
        private string contactName;
        private string alias;
        private string imageProfileContactPath;
        private string codicePrenotazione;
        private bool autistaMode;
        private bool adminMode;
        private bool showContactView;
        private bool editImporti;
        private string numMaxPasseggeri;
        private string numMaxBagMano;
        private string numMaxBagStiva;
        private string categoria;
        private bool showIconOpenInfoExtendedVoloTreno;
        private bool showIconOpenInfoExtendedNote;
        private string catTitolo;
        private string contactPhoneNumber;
        private bool hasCredito;
        private decimal credito;
        private string creditoText;
        private decimal importoTotale;
        private string importoTotaleText;
        private string importoNumber;
        private bool isSaveButtonVisible;
        private bool isSaveButtonAdminVisible;
        private bool isSaveAndInviaButtonAdminVisible;
        private string cdc;
        private string commessa;
        private string campo2;
        private string campo4;
        private string aliquotaIva;
        private string preventivo;
        private string imponibile;
        private string prezzoCollaboratore;
        private string dareAvere;
        private string avere;
        private bool showPartnerPoints;
        /// <summary>
        /// Partner points as a number, computed in UpdateImporto and Appearing and passed to the
        /// payment-methods page by GoNext. PartnerPointsforTrip holds the same value as text for
        /// display.
        /// </summary>
        private decimal partnerPointsforTripNumber;
        private string partnerPointsforTrip;
        private string partnerName;
        /// <summary>
        /// Set by CheckChanges when the stored trip differs from ViaggioTemp. LoadViaggioInfo and
        /// CheckChanges combine it with EditableItems.EditMode to decide whether the client save
        /// button shows.
        /// </summary>
        private bool HasUpdates;
        private bool isTour;
        private string descrizioneTour;
        private bool isCarRental;
        private bool isCarPooling;
        private bool isAggiungiPasseggeroVisible;
        private bool isTransDispoOrPooling;
        private bool showTipoDisposizione;
        private BookingMode bookingMode;
        private string kmInclusi;
        private bool showIconModificaPasseggero;
        private bool showEliminaViaggioAdmin;
        private bool showDatiFatturazione;
        private bool showDettagliLimo;
        private bool showPrezzoCollaboratore;
        private bool showDare;
        private bool showAvere;
        private bool showDareRicevuto;
        private bool showAvereRicevuto;
        private bool canModifyImportiCondivisi;
        private bool canModifyDare;
        private bool viaggioConcluso;
        private bool importoFissato;
        private string emitReceiptButtonText;
        private bool showEmitReceiptButton;
        private bool showComunicazioneViaggio;
        private string comunicazioneText;
        private string buttonAdminReportText;
        private bool showIconReshowComunicazioneViaggio;
        #endregion

        /// <summary>
        /// Working copy of the trip. LoadViaggioInfo and Appearing replace it with a fresh read
        /// from ViaggioPersistence, and save paths edit it in place before storing or sending it.
        /// </summary>
        private ViaggiModel CurrentViaggio;
        private Registration CurrentUser;
        /// <summary>
        /// Assigned only by the constructor. It selects the amount rule in getImportoViaggio and
        /// which buttons and sections LoadViaggioInfo and Appearing turn on.
        /// </summary>
        private RiepilogoViaggioMode RiepilogoViaggioMode;
        /// <summary>
        /// Base name, without the .jpg suffix, that Appearing looks up in photo storage. It is
        /// built by FormatStringForPhotoName from the client ID, or from the driver ID once the
        /// driver is known.
        /// </summary>
        private string photoContactProfileName;
        /// <summary>
        /// True when the user has master accounts and the first one does not set
        /// PrezzoTotaleSlaves. Such users see amounts without VAT in the confirmation mode.
        /// </summary>
        private bool isCompanyUser;
        /// <summary>
        /// The first non-empty code of the first two partner keys read in the constructor. Whether
        /// it is empty alone decides ShowPartnerPoints.
        /// </summary>
        private string partnerCode;
        /// <summary>
        /// Shown once as a toast by Appearing outside driver mode, then cleared so later
        /// appearances do not repeat it.
        /// </summary>
        private string successToastText;
        public string Tipo { get; set; }

        /// <summary>
        /// Catalog format text with two slots, for hold and hand luggage counts. GoNext and
        /// SaveViaggioAdmin fill it into Spieg_extra, and Appearing reads the first two numbers
        /// back out of that text.
        /// </summary>
        public string NoteBagagliText { get; set; }

        public string Partenza
        {
            get { return partenza; }
            set { this.RaiseAndSetIfChanged(ref partenza, value); }
        }

        public string Arrivo
        {
            get { return arrivo; }
            set {  this.RaiseAndSetIfChanged(ref arrivo, value); }
        }

        /// <summary>
        /// Path or address of the attached sign document. GoToCartello opens it and prefixes a
        /// fixed base address when it does not start with http.
        /// </summary>
        public string CartelloPath { get; set; }

        public string Disposizione
        {
            get { return disposizione; }
            set { this.RaiseAndSetIfChanged(ref disposizione, value); }
        }

        public bool ShowArrivo { get; set; }

        public string Data
        {
            get { return data; }
            set { this.RaiseAndSetIfChanged(ref data, value); }
        }

        public string Ora
        {
            get { return ora; }
            set { this.RaiseAndSetIfChanged(ref ora, value); }
        }

        public string DataFine { get; set; }

        public string OraFine { get; set; }

        public string DescrizioneMezzo
        {
            get { return descrizioneMezzo; }
            set { this.RaiseAndSetIfChanged(ref descrizioneMezzo, value); }
        }

        public string MezzoModello
        {
            get { return mezzoModello; }
            set { this.RaiseAndSetIfChanged(ref mezzoModello, value); }
        }

        public string MezzoTarga
        {
            get { return mezzoTarga; }
            set { this.RaiseAndSetIfChanged(ref mezzoTarga, value); }
        }

        public string Importo
        {
            get { return importo; }
            set { this.RaiseAndSetIfChanged(ref importo, value); }
        }

        public string ModalitaPagamento
        {
            get { return modalitaPagamento; }
            set { this.RaiseAndSetIfChanged(ref modalitaPagamento, value); }
        }

        public string IvaLabelText { get; set; }

        public string MapUrl
        {
            get { return mapUrl; }
            set { this.RaiseAndSetIfChanged(ref mapUrl, value); }
        }

        public string Telefono
        {
            get { return telefono; }
            set { this.RaiseAndSetIfChanged(ref telefono, value); }
        }

        public string ContactViewLabelFirstLineText { get; set; }

        public ICommand BackCommand { get; set; }

        public ICommand SaveViaggioCommand { get; set; }

        public ICommand SaveViaggioAdminCommand { get; set; }

        public ICommand SaveViaggioInviaAdminCommand { get; set; }

        public ICommand EditViaggioCommand { get; set; }

        public ICommand OpenCartelloCommand { get; set; }

        public ICommand AnnullaViaggioCommand { get; set; }

        public ICommand PagaNexiCommand { get; set; }

        public ICommand UpdateViaggioStatusCommand { get; set; }

        public ICommand DettagliReportCommand { get; set; }

        public ICommand DeleteViaggioCommand { get; set; }

        public ICommand RiprendiViaggioCommand { get; set; }

        public ICommand AccettaCommand { get; set; }

        public ICommand RifiutaCommand { get; set; }

        public ICommand ShareViaggioCommand { get; set; }

        public ICommand CondividiViaggioCommand { get; set; }

        public ICommand AssegnaAutistaCommand { get; set; }

        public ICommand CambiaStatusProntoDaFatturareCommand { get; set; }

        public ICommand CambiaStatusFatturatoCommand { get; set; }

        public ICommand CheckTripChangesCommand { get; set; }

        public ICommand OpenExternalMapCommand { get; set; }

        public IMelbetraPaymentAPI PaymentAPIService { get; set; }

        public ICommand IncreaseDecreaseQuantityCommand { get; set; }

        public ICommand OpenAziendaInfoCommand
        {
            get { return openAziendaInfoCommand; }
            set { this.RaiseAndSetIfChanged(ref openAziendaInfoCommand, value); }
        }

        public ICommand PhoneToContactCommand
        {
            get => phoneToCommand;
            set => this.RaiseAndSetIfChanged(ref phoneToCommand, value);
        }
        public ICommand EmitReceiptCommand { get; set; }

        public string Passeggero
        {
            get { return passeggero; }
            set { this.RaiseAndSetIfChanged(ref passeggero, value); }
        }

        public string Cliente
        {
            get { return cliente; }
            set { this.RaiseAndSetIfChanged(ref cliente, value); }
        }

        public string EmailPasseggero
        {
            get { return emailPasseggero; }
            set { this.RaiseAndSetIfChanged(ref emailPasseggero, value); }
        }

        public string CellularePasseggero
        {
            get { return cellularePasseggero; }
            set { this.RaiseAndSetIfChanged(ref cellularePasseggero, value); }
        }

        public string NumeroPersone
        {
            get { return numeroPersone; }
            set { this.RaiseAndSetIfChanged(ref numeroPersone, value); }
        }

        public string NumeroBagagliStiva
        {
            get { return numeroBagagliStiva; }
            set { this.RaiseAndSetIfChanged(ref numeroBagagliStiva, value); }
        }

        public string NumeroBagagliMano
        {
            get { return numeroBagagliMano; }
            set { this.RaiseAndSetIfChanged(ref numeroBagagliMano, value); }
        }

        public string Distanza
        {
            get { return distanza; }
            set { this.RaiseAndSetIfChanged(ref distanza, value); }
        }

        public string Tempo
        {
            get { return tempo; }
            set { this.RaiseAndSetIfChanged(ref tempo, value); }
        }

        public string Note
        {
            get { return note; }
            set { this.RaiseAndSetIfChanged(ref note, value); }

        }

        public string NumeroTrenoVolo
        {
            get { return numeroTrenoVolo; }
            set { this.RaiseAndSetIfChanged(ref numeroTrenoVolo, value); }
        }

        public ViaggiStatus Status
        {
            get { return status; }
            set { this.RaiseAndSetIfChanged(ref status, value); }
        }

        public HtmlWebViewSource HtmlDescrizioneViaggio
        {
            get { return htmlDescrizioneViaggio; }
            set { this.RaiseAndSetIfChanged(ref htmlDescrizioneViaggio, value); }
        }

        public HtmlWebViewSource HtmlNumVolo
        {
            get { return htmlNumVolo; }
            set { this.RaiseAndSetIfChanged(ref htmlNumVolo, value); }
        }

        public string Stato
        {
            get { return stato; }
            set { this.RaiseAndSetIfChanged(ref stato, value); }
        }

        public string ButtonAutistaText
        {
            get { return buttonAutistaText; }
            set { this.RaiseAndSetIfChanged(ref buttonAutistaText, value); }
        }

        public bool ShowUpdateButton
        {
            get { return showUpdateButton; }
            set { this.RaiseAndSetIfChanged(ref showUpdateButton, value); }
        }

        public bool ShowReportButton
        {
            get { return showReportButton; }
            set { this.RaiseAndSetIfChanged(ref showReportButton, value); }
        }

        public bool ViaggioCondiviso
        {
            get { return viaggioCondiviso; }
            set { this.RaiseAndSetIfChanged(ref viaggioCondiviso, value); }
        }

        public bool ShowProntoDaFatturare
        {
            get { return showProntoDaFatturare; }
            set { this.RaiseAndSetIfChanged(ref showProntoDaFatturare, value); }
        }

        public bool ShowFatturato
        {
            get { return showFatturato; }
            set { this.RaiseAndSetIfChanged(ref showFatturato, value); }
        }

        public bool Ricevuto
        {
            get { return ricevuto; }
            set
            {
                this.RaiseAndSetIfChanged(ref ricevuto, value);
            }
        }

        public bool Trasferito
        {
            get { return trasferito; }
            set
            {
                this.RaiseAndSetIfChanged(ref trasferito, value);
            }
        }

        public bool ShowCondividi
        {
            get { return showCondividi; }
            set
            {
                this.RaiseAndSetIfChanged(ref showCondividi, value);
            }
        }

        public bool DaAccettare
        {
            get { return daAccettare; }
            set
            {
                this.RaiseAndSetIfChanged(ref daAccettare, value);
            }
        }

        public bool ShowNexiPayment
        {
			get { return showNexiPayment; }
			set { this.RaiseAndSetIfChanged(ref showNexiPayment, value); }
		}

        public bool ShowMezzo
        {
            get { return showMezzo; }
            set { this.RaiseAndSetIfChanged(ref showMezzo, value);  }
        }

        public bool ShowCartello
        {
            get { return showCartello; }
            set { this.RaiseAndSetIfChanged(ref showCartello, value); }
        }

        public bool ShowTotale
        {
            get { return showTotale; }
            set { this.RaiseAndSetIfChanged(ref showTotale, value); }
        }

        public string ContactName
        {
            get { return contactName; }
            set { this.RaiseAndSetIfChanged(ref contactName, value);  }
        }

        public string Alias
        {
            get { return alias; }
            set { this.RaiseAndSetIfChanged(ref alias, value); }
        }
        public string ImageProfileContactPath
        {
            get { return imageProfileContactPath; }
            set { this.RaiseAndSetIfChanged(ref imageProfileContactPath, value);  }
        }

        public string CodicePrenotazione
        {
            get { return codicePrenotazione; }
            set { this.RaiseAndSetIfChanged(ref codicePrenotazione, value); }
        }

        public bool ShowCloseIcon { get; set; }

        public bool ShowDeleteIcon { get; set; }

        public bool ShowHomeIcon { get; set; }

        public bool AutistaMode
        {
            get { return autistaMode; }
            set { this.RaiseAndSetIfChanged(ref autistaMode, value); }
        }

        public bool AdminMode
        {
            get { return adminMode; }
            set { this.RaiseAndSetIfChanged(ref adminMode, value);  }
        }

        public bool ShowMappa { get; set; }

        public bool ShowContactView
        {
            get { return showContactView; }
            set { this.RaiseAndSetIfChanged(ref showContactView, value);  }
        }

        public bool EditImporti
        {
            get { return editImporti; }
            set { this.RaiseAndSetIfChanged(ref editImporti, value); }
        }

        public bool ShowViaggioCondivisoInfo { get; set; }

        public string NumMaxPasseggeri
        {
            get { return numMaxPasseggeri; }
            set { this.RaiseAndSetIfChanged(ref numMaxPasseggeri, value); }
        }
        public string NumMaxBagMano
        {
            get { return numMaxBagMano; }
            set { this.RaiseAndSetIfChanged(ref numMaxBagMano, value); }
        }
        public string NumMaxBagStiva
        {
            get { return numMaxBagStiva; }
            set { this.RaiseAndSetIfChanged(ref numMaxBagStiva, value); }
        }

        public string Categoria
        {
            get { return categoria; }
            set { this.RaiseAndSetIfChanged(ref categoria, value); }
        }

        public string NumSeggiolini { get; set; }

        public bool ShowIconOpenInfoExtendedVoloTreno
        {
            get { return showIconOpenInfoExtendedVoloTreno; }
            set { this.RaiseAndSetIfChanged(ref showIconOpenInfoExtendedVoloTreno, value);  }
        }

        public bool ShowIconOpenInfoExtendedNote
        {
            get { return showIconOpenInfoExtendedNote; }
            set { this.RaiseAndSetIfChanged(ref showIconOpenInfoExtendedNote, value); }
        }

        public string CatTitolo
        {
            get { return catTitolo; }
            set { this.RaiseAndSetIfChanged(ref catTitolo, value); }
        }

        public string ContactPhoneNumber
        {
            get { return contactPhoneNumber; }
            set { this.RaiseAndSetIfChanged(ref contactPhoneNumber, value); }
        }

        public bool HasCredito
        {
            get { return hasCredito; }
            set { this.RaiseAndSetIfChanged(ref hasCredito, value);  }
        }

        public decimal Credito
        {
            get { return credito; }
            set
            {
                this.RaiseAndSetIfChanged(ref credito, value);
                // Also rebuilds CreditoText with the trip currency symbol, or with the saved
                // currency setting when no trip is loaded yet, as in the constructor where Credito
                // is set before CurrentViaggio. A value of 12.345 shows as the symbol followed by
                // 12.34, because Math.Round sends midpoints to even.
                CreditoText = String.Format("{0} {1}", Melbetra.Helpers.CurrencyHelper.GetCurrencySymbol(CurrentViaggio?.ValutaRichiesta ?? SettingsPersistence.GetCurrency().ToString()), Math.Round(value, 2));
            }
        }

        public string CreditoText
        {
            get { return creditoText; }
            set { this.RaiseAndSetIfChanged(ref creditoText, value); }

        }

        public decimal ImportoTotale { 
            get { return importoTotale; }
            set {
                this.RaiseAndSetIfChanged(ref importoTotale, value);
                // Zero or negative totals blank both texts rather than showing 0.00. A total of
                // 99.999 gives the symbol followed by 100.00, and ImportoNumber becomes 100.00.
                ImportoTotaleText = value > 0 ? String.Format("{0} {1}", Melbetra.Helpers.CurrencyHelper.GetCurrencySymbol(CurrentViaggio?.ValutaRichiesta ?? SettingsPersistence.GetCurrency().ToString()), Math.Round(value, 2)) : "";
                ImportoNumber = value > 0 ? String.Format("{0}", Math.Round(value, 2)) : "";
            }
        }

        public string ImportoTotaleText
        {
            get { return importoTotaleText; }
            set { this.RaiseAndSetIfChanged(ref importoTotaleText, value);  }
        }

        public string ImportoNumber
        {
            get { return importoNumber; }
            set { this.RaiseAndSetIfChanged(ref importoNumber, value); }
        }

        public bool IsSaveButtonVisible
        {
            get { return isSaveButtonVisible; }
            set { this.RaiseAndSetIfChanged(ref isSaveButtonVisible, value); }
        }

        public bool IsSaveButtonAdminVisible
        {
            get { return isSaveButtonAdminVisible; }
            set { this.RaiseAndSetIfChanged(ref isSaveButtonAdminVisible, value); }
        }

        public bool IsSaveAndInviaButtonAdminVisible
        {
            get { return isSaveAndInviaButtonAdminVisible; }
            set { this.RaiseAndSetIfChanged(ref isSaveAndInviaButtonAdminVisible, value); }
        }

        public string Cdc
        {
            get { return cdc; }
            set { this.RaiseAndSetIfChanged(ref cdc, value); }
        }

        public string Commessa
        {
            get { return commessa; }
            set { this.RaiseAndSetIfChanged(ref commessa, value); }
        }

        public string Campo2
		{
			get { return campo2; }
			set { this.RaiseAndSetIfChanged(ref campo2, value); }
		}

		public string Campo4
		{
			get { return campo4; }
			set { this.RaiseAndSetIfChanged(ref campo4, value); }
		}

		public string AliquotaIva
        {
            get { return aliquotaIva; }
            set
            {
                this.RaiseAndSetIfChanged(ref aliquotaIva, value);
                // When both the rate and Imponibile parse as decimals in the current culture,
                // ImportoNumber is recalculated with calcolaTotale. For example, Imponibile 100.00
                // and rate 22 give 122.00. Text that does not parse leaves ImportoNumber as it
                // was.
                if (!String.IsNullOrEmpty(value))
                {
                    decimal parsedValue;
                    if (decimal.TryParse(value, out parsedValue))
                    {
                        var aliquota = Decimal.Parse(value);
                        if (!String.IsNullOrEmpty(Imponibile) && Decimal.TryParse(Imponibile, out parsedValue))
                        {
                            var imponibileValue = Decimal.Parse(Imponibile);
                            ImportoNumber = Math.Round(calcolaTotale(imponibileValue, aliquota), 2).ToString();
                        }
                    }
                }
            }
        }

        public string Preventivo
        {
            get { return preventivo; }
            set { this.RaiseAndSetIfChanged(ref preventivo, value); }
        }

        public string Imponibile
        {
            get { return imponibile; }
            set
            {
                this.RaiseAndSetIfChanged(ref imponibile, value);
                // Mirrors the AliquotaIva setter, so editing either field keeps ImportoNumber in
                // step. Whichever of the two is set second triggers the calculation, as in
                // LoadViaggioInfo where the rate is assigned first and Imponibile after it.
                if (!String.IsNullOrEmpty(value))
                {
                    decimal parsedValue;
                    if (decimal.TryParse(value, out parsedValue))
                    {
                        var imponibileValue = Decimal.Parse(value);
                        if (!String.IsNullOrEmpty(AliquotaIva) && Decimal.TryParse(AliquotaIva, out parsedValue))
                        {
                            var aliquota = Decimal.Parse(AliquotaIva);
                            ImportoNumber = Math.Round(calcolaTotale(imponibileValue, aliquota), 2).ToString();
                        }
                    }
                }
            }
        }

        public string PrezzoCollaboratore
        {
            get { return prezzoCollaboratore; }
            set { this.RaiseAndSetIfChanged(ref prezzoCollaboratore, value); }
        }

        public string DareAvere
        {
            get { return dareAvere; }
            set { this.RaiseAndSetIfChanged(ref dareAvere, value); }

        }

        public string Avere
        {
            get { return avere; }
            set { this.RaiseAndSetIfChanged(ref avere, value); }
        }

        public bool ShowPartnerPoints
        {
            get { return showPartnerPoints; }
            set { this.RaiseAndSetIfChanged(ref showPartnerPoints, value); }
        }

        public string PartnerPointsforTrip
        {
            get { return partnerPointsforTrip; }
            set { this.RaiseAndSetIfChanged(ref partnerPointsforTrip, value); }
        }

        public string PartnerName
        {
            get { return partnerName; }
            set { this.RaiseAndSetIfChanged(ref partnerName, value);  }
        }

        public bool ViaggioModified { 
            get {
                // Relies on ViaggiModel.Equals to compare the working copy with the baseline.
                // Appearing uses it to decide whether the addresses must be geocoded again and the
                // trip stored.
                return !this.CurrentViaggio.Equals(ViaggioTemp);
            } 
        }

        public bool IsTour
        {
            get { return isTour; }
            set { this.RaiseAndSetIfChanged(ref isTour, value);  }
        }

        public string DescrizioneTour
        {
            get { return descrizioneTour; }
            set { this.RaiseAndSetIfChanged(ref descrizioneTour, value);  }
        }

        public bool IsCarRental
        {
            get { return isCarRental; }
            set { this.RaiseAndSetIfChanged(ref isCarRental, value);  }
        }

        public bool IsCarPooling
        {
            get { return isCarPooling; }
            set { this.RaiseAndSetIfChanged(ref isCarPooling, value);  }
        }

        public bool IsAggiungiPasseggeroVisible
        {
            get { return isAggiungiPasseggeroVisible; }
            set { this.RaiseAndSetIfChanged(ref isAggiungiPasseggeroVisible, value); }
        }

        public bool IsTransOrDispoOrPooling
        {
            get { return isTransDispoOrPooling; }
            set { this.RaiseAndSetIfChanged(ref isTransDispoOrPooling, value);  }
        }

        public bool ShowTipoDisposizione
        {
            get { return showTipoDisposizione; }
            set { this.RaiseAndSetIfChanged(ref showTipoDisposizione, value); }
        }

        public BookingMode BookingMode
        {
            get { return bookingMode; }
            set { this.RaiseAndSetIfChanged(ref bookingMode, value); }
        }

        public string AgeConducente { get; set; }

        public int AddPasseggero { get; set; }

        public string KmInclusi
        {
            get { return kmInclusi; }
            set { this.RaiseAndSetIfChanged(ref kmInclusi, value); }
        }

        public bool ShowIconModificaPasseggero
        {
            get { return showIconModificaPasseggero; }
            set { this.RaiseAndSetIfChanged(ref showIconModificaPasseggero, value); }

        }

        public bool ShowEliminaViaggioAdmin
        {
            get { return showEliminaViaggioAdmin; }
            set { this.RaiseAndSetIfChanged(ref showEliminaViaggioAdmin, value);  }
        }

        public bool ShowDatiFatturazione
        {
            get { return showDatiFatturazione; }
            set { this.RaiseAndSetIfChanged(ref showDatiFatturazione, value); }
        }

        public bool ShowDettagliLimo
        {
            get { return showDettagliLimo; }
            set { this.RaiseAndSetIfChanged(ref showDettagliLimo, value);  }
        }

        public bool ShowPrezzoCollaboratore
        {
            get { return showPrezzoCollaboratore; }
            set { this.RaiseAndSetIfChanged(ref showPrezzoCollaboratore, value);  }
        }

        public bool ShowDare
        {
            get { return showDare; }
            set { this.RaiseAndSetIfChanged(ref showDare, value);  }
        }

        public bool ShowAvere
        {
            get { return showAvere; }
            set { this.RaiseAndSetIfChanged(ref showAvere, value); }
        }

        public bool ShowDareRicevuto
        {
            get { return showDareRicevuto; }
            set { this.RaiseAndSetIfChanged(ref showDareRicevuto, value); }
        }

        public bool ShowAvereRicevuto
        {
            get { return showAvereRicevuto; }
            set { this.RaiseAndSetIfChanged(ref showAvereRicevuto, value);  }
        }

        public bool CanModifyImportiCondivisi
        {
            get { return canModifyImportiCondivisi; }
            set { this.RaiseAndSetIfChanged(ref canModifyImportiCondivisi, value); }
        }

        public bool CanModifyDare
        {
            get { return canModifyDare; }
            set { this.RaiseAndSetIfChanged(ref canModifyDare, value); }
        }

        public bool ViaggioNonConcluso
        {
            // Holds the negation of the trip's Concluso flag as set by LoadViaggioInfo, whatever
            // the backing field's name suggests. It gates admin saving and the trip communication.
            get { return viaggioConcluso; }
            set { this.RaiseAndSetIfChanged(ref viaggioConcluso, value);  }
        }

        public bool ImportoFissato
        {
            get { return importoFissato; }
            set { this.RaiseAndSetIfChanged(ref importoFissato, value); }
        }

        public string EmitReceiptButtonText
        {
            get { return emitReceiptButtonText; }
            set { this.RaiseAndSetIfChanged(ref emitReceiptButtonText, value); }
        }

        public bool ShowEmitReceiptButton
        {
            get { return showEmitReceiptButton; }
            set { this.RaiseAndSetIfChanged(ref showEmitReceiptButton, value); }
        }

        public bool ShowComunicazioneViaggio
        {
            get { return showComunicazioneViaggio; }
            set { this.RaiseAndSetIfChanged(ref showComunicazioneViaggio, value); }
        }

        public string ComunicazioneText
        {
            get { return comunicazioneText; }
            set { this.RaiseAndSetIfChanged(ref comunicazioneText, value); }
        }

        public string ButtonAdminReportText
        {
            get { return buttonAdminReportText; }
            set { this.RaiseAndSetIfChanged(ref buttonAdminReportText, value);  }
        }

        public bool ShowIconReshowComunicazioneViaggio
        {
            get { return showIconReshowComunicazioneViaggio; }
            set { this.RaiseAndSetIfChanged(ref showIconReshowComunicazioneViaggio, value); }
        }

        public string RecapDescriptionText { get; set; }
        public EditableItemsModel EditableItems { get; set; }

        public ICommand PresaVisioneCommand { get; set; }

        public ICommand ReshowComunicazioneViaggioCommand { get; set; }


        private bool firstAppear = true;
        /// <summary>
        /// Baseline copy taken in the constructor and replaced after a successful client save in
        /// GoNext. Any difference from CurrentViaggio means the trip was edited on another page
        /// since.
        /// </summary>
        public ViaggiModel ViaggioTemp;
        /// <summary>
        /// Filled only in admin mode, by Appearing, and offered by SelectMetodoDiPagamento. In
        /// other modes it stays empty.
        /// </summary>
        private List<MetodoPagamentoModel> metodiPagamento = new List<MetodoPagamentoModel>();

        /// <summary>
        /// successToastText is shown once when the page first appears. isAdmin skips the cancel
        /// confirmation and the luggage prompt, and changes which billing sections and report
        /// options show.
        /// </summary>
        public BookingConfermaViewModel(RiepilogoViaggioMode riepilogoViaggioMode, string successToastText = "", bool isAdmin = false)
        {
            RiepilogoViaggioMode = riepilogoViaggioMode;
            this.isAdmin = isAdmin;
            BackCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await BackButton();
            });
            EditViaggioCommand = ReactiveCommand.CreateFromTask<String>((t) =>
            {
                return EditViaggio(t);
            });

            AnnullaViaggioCommand = ReactiveCommand.CreateFromTask(() =>
            {
                return AnnullaViaggio();
            });

            SaveViaggioCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await SaveViaggio(true, true);
            });

            SaveViaggioAdminCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await SaveViaggioAdmin();
            });

            SaveViaggioInviaAdminCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await SaveViaggioAdmin(true);
            });

            UpdateViaggioStatusCommand  = ReactiveCommand.CreateFromTask(async () =>
            {
                await UpdateViaggioStatus();
            });

            DettagliReportCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await GoToReport();
            });

            PagaNexiCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await NexiPayment();
            });

            DeleteViaggioCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await DeleteViaggio();
            });

            ShareViaggioCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await ShareViaggio();
            });

            OpenCartelloCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await GoToCartello();
            });

            // CheckChanges is synchronous, so this task completes as soon as the comparison is
            // done.
            CheckTripChangesCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                CheckChanges();
            });

            PresaVisioneCommand = ReactiveCommand.Create(() =>
            {
                PresaVisioneViaggio();
            });

            ReshowComunicazioneViaggioCommand = ReactiveCommand.Create(() =>
            {
                ReshowComunicazioneViaggio(); 
            });

            AssegnaAutistaCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await GoToAssegnaAutista();
            });

            CondividiViaggioCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await GoToCondividi();
            });

            CambiaStatusProntoDaFatturareCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await CambiaStatusProntoDaFatturare();
            });

            CambiaStatusFatturatoCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await CambiaStatusFatturato();
            });

            RiprendiViaggioCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await RiprendiViaggio();
            });

            AccettaCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await Accetta();
            });

            RifiutaCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await Rifiuta();
            });

            EmitReceiptCommand = ReactiveCommand.CreateFromTask(async() => 
            {
                await EmitReceipt();
            });

            // Resolved from the container here, so IMelbetraPaymentAPI must be registered before
            // this view model is built. Appearing and the payment and payment-mode calls all use
            // it.
            PaymentAPIService = (IMelbetraPaymentAPI)Nostromo.Container.Default.Resolve(typeof(IMelbetraPaymentAPI));

            // Both web sources must exist before LoadViaggioInfo assigns their Html property,
            // which it does without null checks.
            HtmlNumVolo = new Xamarin.Forms.HtmlWebViewSource();
            HtmlDescrizioneViaggio = new Xamarin.Forms.HtmlWebViewSource();
            NumeroBagagliStiva = String.Empty;
            NumeroBagagliMano = String.Empty;

            // The stored user must be present: userInfo here, and lrm grants later, are read
            // without null checks.
            this.CurrentUser = UserPersistence.GetStoredUser();
            HasCredito = false;
            // Credito is set before CurrentViaggio is loaded, so its text uses the saved currency
            // setting rather than the trip's currency.
            Credito = 0;
            isCompanyUser = CurrentUser.userInfo.Master?.Any() ?? false;
            if (this.isCompanyUser)
            {
                // FirstOrDefault returns an element here because Any was true. A first master with
                // PrezzoTotaleSlaves set makes the user count as a non-company user.
                isCompanyUser = !CurrentUser.userInfo.Master.FirstOrDefault().PrezzoTotaleSlaves;
            }
            CurrentViaggio = ViaggioPersistence.GetStoredViaggio();
            // A missing VAT rate is treated as 10 for the label, and the rate is rounded to a
            // whole number, so 22.4 shows as 22.
            decimal aliquotaIvaPrezzo = CurrentViaggio.AliquotaIva ?? 10m;
            decimal aliquotaIva = Math.Round(aliquotaIvaPrezzo,0);
            // Company users in confirmation mode, and the admin confirmation mode, get the label
            // for amounts without VAT. Every other case gets the VAT-included label. This matches
            // the confirmation branches of getImportoViaggio.
            IvaLabelText = (riepilogoViaggioMode == RiepilogoViaggioMode.RiepilogoEConferma && isCompanyUser) || riepilogoViaggioMode == RiepilogoViaggioMode.RiepilogoEConfermaAdmin ? String.Format(Catalog.GetValue("RiepilogoTotaleNoIvaLabelText"), aliquotaIva) : String.Format(Catalog.GetValue("RiepilogoTotaleConIvaLabelText"), aliquotaIva);
            // Baseline for change detection. CheckChanges, ViaggioModified and UpdateMap compare
            // later reads of the stored trip against it.
            ViaggioTemp = CurrentViaggio;
            IsSaveButtonVisible = false;
            IsSaveButtonAdminVisible = false;
            IsSaveAndInviaButtonAdminVisible = false;
            NoteBagagliText = Catalog.GetValue("NoteBagagliText");

            // The first non-empty code among the first two keys picks the partner name and recap
            // text. When neither is set, the third name and text are used even if its own key is
            // empty.
            var flyingBlueCode = ConfigurationPersistence.GetConfigurationValue("FlyingBlueCode");
            var milleMigliaCode = ConfigurationPersistence.GetConfigurationValue("MilleMigliaCode");
            var volareCode = ConfigurationPersistence.GetConfigurationValue("VolareMembershipNumber");
            PartnerName = "Partner";
            if (!string.IsNullOrEmpty(flyingBlueCode))
            {
                PartnerName = "Flying Blue";
                RecapDescriptionText = Catalog.GetValue("FlyingBlueRecapDescriptionText");
            }
            else if (!string.IsNullOrEmpty(milleMigliaCode))
			{
                PartnerName = "MilleMiglia";
                RecapDescriptionText = Catalog.GetValue("MilleMigliaRecapDescriptionText");
			}
            else
            {
                PartnerName = "Volare";
                RecapDescriptionText = Catalog.GetValue("VolareRecapDescriptionText");
            }
            // Only the first two codes feed partnerCode, so the third key on its own never enables
            // the points display.
            partnerCode = !string.IsNullOrEmpty(flyingBlueCode) ? flyingBlueCode : milleMigliaCode;
            ShowPartnerPoints = !string.IsNullOrWhiteSpace(partnerCode);
            this.successToastText = successToastText;
            IncreaseDecreaseQuantityCommand = ReactiveCommand.Create<String>((n) =>
            {
                IncreaseDecreaseQuantity(n);
            });

            // LoadViaggioInfo waits synchronously on several network calls, so constructing this
            // view model takes as long as those calls do.
            LoadViaggioInfo();
            OpenExternalMapCommand = ReactiveCommand.CreateFromTask(() =>
            {
                return OpenExternalMap();
            });
        }

        private void IncreaseDecreaseQuantity(string nChar)
        {
            // The parameter is integer text. A positive value adds one passenger; zero or a
            // negative value removes one. With NumeroPersone "3", "1" gives "4" and "-1" gives
            // "2". int.Parse throws FormatException if either value is not integer text.
            var increase = int.Parse(nChar);
            if (increase > 0)
            {
                this.NumeroPersone = (Int32.Parse(this.NumeroPersone) + 1).ToString();
            }
            else
            {
                this.NumeroPersone = (Int32.Parse(this.NumeroPersone) -1).ToString();
            }

        }

        /// <summary>
        /// fromUpdate is passed to getImportoViaggio, so a client view reloaded after a save shows
        /// the amount with VAT added instead of the rounded stored value. Lookups here use
        /// Task.Run(...).Result, so the caller waits for each one in turn.
        /// </summary>
        private void LoadViaggioInfo(bool fromUpdate = false)
        {
            // Restores the user if it was cleared. The grants check and the passenger defaults
            // below read CurrentUser.
            if (CurrentUser == null)
            {
                CurrentUser = UserPersistence.GetStoredUser();
            }
            AutistaMode = RiepilogoViaggioMode == RiepilogoViaggioMode.RiepilogoAutista;
            AdminMode = RiepilogoViaggioMode == RiepilogoViaggioMode.RiepilogoAdmin;
            // Rereads the trip so values stored by the edit pages are shown. Anything held only in
            // the previous CurrentViaggio object is replaced.
            CurrentViaggio = ViaggioPersistence.GetStoredViaggio();
            ShowDatiFatturazione = !AutistaMode;
            // Billing data is hidden for drivers, for admins looking at received trips, and for
            // admin users on the client confirmation page.
            if ((AdminMode && CurrentViaggio.Ricevuto) || (isAdmin && (RiepilogoViaggioMode == RiepilogoViaggioMode.RiepilogoEConferma)))
            {
                ShowDatiFatturazione = false;
            }
            // Partner details show only in admin mode, and only for trips that carry a
            // collaborator ID.
            ShowDettagliLimo = AdminMode && CurrentViaggio.ID_Collaboratore != null;
            // Recreated on every load so it calls the passenger's mobile. In non-driver modes
            // Appearing may replace it with a call to the driver, or clear it for occasional
            // drivers.
            PhoneToContactCommand = ReactiveCommand.Create(() =>
            {
                this.MakeCall(this.CellularePasseggero);
            });
            ShowArrivo = CurrentViaggio.IsTransfer;
            ShowTipoDisposizione = CurrentViaggio.IsDispo;
            Partenza = CurrentViaggio.Partenza;
            Arrivo = CurrentViaggio.Destinazione;
            CartelloPath = CurrentViaggio.PathAllegatoDescrizione;
            ShowCartello = !string.IsNullOrEmpty(CartelloPath);
            Disposizione = CurrentViaggio.Destinazione;
            // Dates use fixed dd/MM/yyyy and HH:mm patterns. DataFine and OraFine stay null when
            // the trip has no end date, and Appearing checks that before computing included
            // kilometres.
            Data = CurrentViaggio.Data.ToString("dd/MM/yyyy");
            Ora = CurrentViaggio.FormatOra;
            DataFine = CurrentViaggio.DataFine?.ToString("dd/MM/yyyy");
            OraFine = CurrentViaggio.DataFine?.ToString("HH:mm");
            Tipo = CurrentViaggio.IsDispo ? Catalog.GetValue("BookingConfermaLabeTextTipoDisposizione") : Catalog.GetValue("BookingConfermaLabeTextTipoTransfer");
            AutistaMode = RiepilogoViaggioMode == RiepilogoViaggioMode.RiepilogoAutista;
            // A trip counts as shared when it was transferred, or when it is shared and not
            // received. Condiviso true with Ricevuto false gives true. Condiviso true with
            // Ricevuto true and Trasferito false gives false.
            ViaggioCondiviso = CurrentViaggio.Trasferito || (CurrentViaggio.Condiviso && !CurrentViaggio.Ricevuto && !CurrentViaggio.Trasferito);
            ShowCondividi = true;
            // Shared trips hide the share button but keep amounts editable. Otherwise only
            // non-driver modes edit amounts, and received trips are locked unless the user has the
            // area_manager grant.
            if (this.ViaggioCondiviso)
            {
                ShowCondividi = false;
                EditImporti = true;
            }
            else
            {
                this.EditImporti = !AutistaMode;
                if (CurrentViaggio.Ricevuto && !CurrentUser.lrm.Grants.Contains("area_manager"))
                {
                    ShowCondividi = false;
                    this.EditImporti = false;
                }
            }
            ShowProntoDaFatturare = (!ViaggioCondiviso && CurrentViaggio.Concluso && !CurrentViaggio.ProntoFattura);
            ShowFatturato = (!ViaggioCondiviso && CurrentViaggio.Concluso && !CurrentViaggio.Fatturato);
            ViaggioNonConcluso = !CurrentViaggio.Concluso;
            // Edit rights start from EditImporti. A trip in progress locks only the Dare amount,
            // and a concluded trip locks every amount.
            CanModifyImportiCondivisi = CanModifyDare = this.EditImporti;
            if (CurrentViaggio.InCorso) CanModifyDare = false;
            if (CurrentViaggio.Concluso)
            {
                CanModifyImportiCondivisi = CanModifyDare = false;
                EditImporti = false;
            }
            // The accept and decline buttons need a received trip whose StatoCondiviso equals 2.
            DaAccettare = CurrentViaggio.StatoCondiviso == 2 && CurrentViaggio.Ricevuto;
            Ricevuto = CurrentViaggio.Ricevuto;
            Trasferito = CurrentViaggio.Trasferito;
            // Admin deletion is offered only for trips that were not transferred, received or
            // shared.
            ShowEliminaViaggioAdmin = !CurrentViaggio.Trasferito && !CurrentViaggio.Ricevuto && !CurrentViaggio.Condiviso;
            // Client modes may edit until the configured number of minutes before departure: with
            // 120 minutes and a 15:00 trip, editing closes at 13:00. Driver mode allows edits
            // until departure, and admin mode at any time.
            var availableToEdit = false;
            if (!AutistaMode && !AdminMode)
            {
                availableToEdit = DateTime.Now < CurrentViaggio.Data.AddMinutes(ConfigurationPersistence.GetBookingValidityMinutesConfiguration() * -1);
            }
            else
            {
                availableToEdit = DateTime.Now < CurrentViaggio.Data;
                if (AdminMode)
                {
                    availableToEdit = true;
                }
            }
            // dateValid is false once the trip is in progress or concluded, whatever the clock
            // says. EditableItemsModel combines it with the time check, the mode and the received
            // flag.
            var dateValid = !CurrentViaggio.Concluso && !CurrentViaggio.InCorso;
            EditableItems = new EditableItemsModel(RiepilogoViaggioMode, availableToEdit, dateValid, isCompanyUser, Ricevuto);
            // The passenger edit icon shows only while amounts are not editable.
            ShowIconModificaPasseggero = EditableItems.Passeggero && !EditImporti;
            // HasUpdates comes from the CheckChanges call that Appearing makes just before this
            // method, so the client save button reflects the latest comparison. The button stays
            // hidden in the confirmation mode.
            IsSaveButtonVisible = HasUpdates && (EditableItems.EditMode && RiepilogoViaggioMode != RiepilogoViaggioMode.RiepilogoEConferma);
            // Note and the flight/train field are taken from the trip only when they are empty, so
            // text typed on this page survives reloads. Their HTML copies wrap the text for the
            // web views.
            if(string.IsNullOrEmpty(Note)){
                Note = CurrentViaggio.DescrizioneViaggio;
                if (!String.IsNullOrEmpty(Note))
                {
                    HtmlDescrizioneViaggio.Html = FillHtmlWithViewport(Note);
                }
            }
            if(string.IsNullOrEmpty(NumeroTrenoVolo)){
                NumeroTrenoVolo = CurrentViaggio.IndicazioneVolo;
                if (!String.IsNullOrEmpty(NumeroTrenoVolo))
                {
                    HtmlNumVolo.Html = FillHtmlWithViewport(NumeroTrenoVolo);
                }
            }
            // Distance shows the trip's km total as stored. Duration shows hours and minutes when
            // it is at least one hour: 1:30 gives "1 Ore 30 Min". Shorter trips use TotalMinutes,
            // so 45 minutes gives "45 Min" and fractions such as 45.5 appear as they are.
            Distanza = string.Format("{0} Km", CurrentViaggio.Tot_km);
            if (CurrentViaggio.Durata.Hours > 0)
            {
                Tempo = String.Format("{0} Ore {1} Min", CurrentViaggio.Durata.Hours, CurrentViaggio.Durata.Minutes);
            }
            else
            {
                Tempo = String.Format("{0} Min", CurrentViaggio.Durata.TotalMinutes);
            }
            // Runs through the ImportoTotale setter, which also refreshes ImportoTotaleText and
            // ImportoNumber.
            ImportoTotale = getImportoViaggio(fromUpdate);

			// The "#.00" pattern drops a zero integer part, so 0.5 shows as ".50" and 12.5 as
			// "12.50".
			Importo = Melbetra.Helpers.CurrencyHelper.GetCurrencySymbol(CurrentViaggio.ValutaRichiesta) + ' ' + String.Format("{0:#.00}", ImportoTotale);
			
			ModalitaPagamento = CurrentViaggio.ModalitaPagamento;
            DescrizioneMezzo = CurrentViaggio.Descrizione;
            string passeggero = String.Empty;
            // Outside driver mode the passenger defaults to the user's name when the trip has
            // none. The driver sees every passenger joined, for example "A; B; ". The bound field
            // is set only while it is still blank.
            if (!AutistaMode)
            {
                passeggero = String.IsNullOrEmpty(CurrentViaggio.Passeggero) ? CurrentUser.name + " " + CurrentUser.surname : CurrentViaggio.Passeggero;
            }
            else
            {
                for (int i = 0; i < CurrentViaggio.Passeggeri.Count; i++)
                {
                    passeggero = passeggero + CurrentViaggio.Passeggeri[i].ViaggiPasseggeri.Passeggero + "; ";
                }
            }
            if (String.IsNullOrWhiteSpace(Passeggero))
            {
                Passeggero = passeggero;
            }

            // Client alias within the company, fetched synchronously. A non-empty payload is shown
            // in brackets, so "X" becomes "[X]". A failed or empty reply leaves Alias unchanged.
            var aliasResponse = Task.Run(async () => {
                var aliasResp = await ViaggiAPIService.GetAlias(CurrentViaggio.ID_Cliente.ToString(), CurrentViaggio.ID_Azienda.ToString());
                return aliasResp;
            }).Result;
            if (aliasResponse?.success == true)
            {
                var _alias = aliasResponse.payload?.ToString() ?? "";
                if (!string.IsNullOrEmpty(_alias)) {
                    Alias = "[" + _alias + "]";
                }
            }

            // Contact fields are filled only when blank. The phone falls back to the user's own
            // number, and in driver mode the mobile comes from the first listed passenger when
            // there is one.
            if (String.IsNullOrWhiteSpace(Telefono))
            {
                Telefono = string.IsNullOrEmpty(CurrentViaggio.CellularePasseggero) ? CurrentUser.phone : CurrentViaggio.CellularePasseggero;
            }
            if (String.IsNullOrWhiteSpace(CellularePasseggero))
            {
                CellularePasseggero = CurrentViaggio.CellularePasseggero;
                if (AutistaMode)
                {
                    var current = CurrentViaggio.Passeggeri.FirstOrDefault();
                    if (current != null)
                    {
                        CellularePasseggero = current.ViaggiPasseggeri.CellularePasseggero;
                    }
                }
            }
            if (String.IsNullOrWhiteSpace(EmailPasseggero))
            {
                EmailPasseggero = CurrentViaggio.Email_cliente;
            }
            // The close icon belongs to the confirmation flow, and the home icon to admin users in
            // the admin summary. The map shows in the driver, admin and client summaries.
            ShowCloseIcon = RiepilogoViaggioMode == RiepilogoViaggioMode.RiepilogoEConferma;
            ShowHomeIcon = RiepilogoViaggioMode == RiepilogoViaggioMode.RiepilogoAdmin && isAdmin;
            ShowMappa = (RiepilogoViaggioMode == RiepilogoViaggioMode.RiepilogoAutista || RiepilogoViaggioMode == RiepilogoViaggioMode.RiepilogoAdmin || RiepilogoViaggioMode == RiepilogoViaggioMode.RiepilogoCliente);
            // Partner-share details are shown to admins for trips that were transferred or shared
            // but not received.
            ShowViaggioCondivisoInfo = AdminMode && (CurrentViaggio.Trasferito || CurrentViaggio.Condiviso) && !CurrentViaggio.Ricevuto;
            // The contact card shows for drivers. Admins and clients see it once a regular or
            // occasional driver is set on the trip.
            if (AutistaMode || (AdminMode && (!string.IsNullOrWhiteSpace(CurrentViaggio.Autista) || !string.IsNullOrWhiteSpace(CurrentViaggio.AutistaOccasionale))) || (RiepilogoViaggioMode == RiepilogoViaggioMode.RiepilogoCliente && (!string.IsNullOrWhiteSpace(CurrentViaggio.Autista) || (!string.IsNullOrWhiteSpace(CurrentViaggio.AutistaOccasionale)))))
            {
                ShowContactView = true;
            }
            else
            {
                ShowContactView = false;
            }
            if (ShowContactView)
            {
                // The card name prefers the regular driver over the occasional one. Its phone
                // starts as the passenger mobile, and Appearing later replaces it with the
                // driver's number.
                this.ContactViewLabelFirstLineText = RiepilogoViaggioMode == RiepilogoViaggioMode.RiepilogoAutista ? Catalog.GetValue("ContactViewLabeAutista") : Catalog.GetValue("ContactViewLabelCliente");
                this.ContactName = String.IsNullOrWhiteSpace(CurrentViaggio.Autista) ? CurrentViaggio.AutistaOccasionale : CurrentViaggio.Autista;
                this.ContactPhoneNumber = CurrentViaggio.CellularePasseggero;

            }
            int idCliente = CurrentViaggio.ID_Cliente;
            // For received trips, the client ID comes from the partner's copy of the trip, loaded
            // by ID_Viaggio_Collaboratore, which must then have a value. A collaborator ID of 1
            // uses a different endpoint. The resulting ID names the contact photo.
            if (CurrentViaggio.Ricevuto)
            {
                var details = Task.Run(async () => {
                    var viaggioDetails = CurrentViaggio.ID_Collaboratore != null && CurrentViaggio.ID_Collaboratore == 1 ? await MelbetraWS.GetViaggioPrisalix(CurrentViaggio.ID_Viaggio_Collaboratore.Value) : await MelbetraWS.GetViaggio(CurrentViaggio.ID_Viaggio_Collaboratore.Value);
                    return viaggioDetails;
                }).Result;
                idCliente = details.ID_Cliente;
            }
            photoContactProfileName = FormatStringForPhotoName(idCliente, AutistaMode);
            // Clients may delete only trips that are neither concluded nor in progress.
            ShowDeleteIcon = RiepilogoViaggioMode == RiepilogoViaggioMode.RiepilogoCliente && CurrentViaggio.NonConcluso && !CurrentViaggio.InCorso;
            Categoria = CurrentViaggio.Categoria;
            CatTitolo = CurrentViaggio.CatTitolo;
            // Capacity defaults to "0". It is then replaced from the vehicle-list entry whose type
            // id matches Categoria, which also supplies the translated category title. A failed
            // call or an empty list keeps the trip's own values.
            NumMaxBagMano = CurrentViaggio?.NumMaxBagMano ?? "0";
            NumMaxPasseggeri = CurrentViaggio?.NumMaxPasseggeri ?? "0";
            NumMaxBagStiva = CurrentViaggio?.NumMaxBagStiva ?? "0";
            var mezziResponse = Task.Run(async () => {
                var mezzi = await ViaggiAPIService.GetListaMezzi();
                return mezzi;
            }).Result;
            if (mezziResponse?.success == true)
            {
                var mezzi = JsonConvert.DeserializeObject<List<PreventivoModel>>(mezziResponse.payload.ToString());
                if (mezzi?.Count > 0) {
                    var mezzoCurrent = mezzi.FirstOrDefault(mez => mez.tipomezzo.id.Equals(CurrentViaggio.Categoria));
                    if (mezzoCurrent != null) {
                        CatTitolo = Catalog.GetValue(mezzoCurrent.tipomezzo.title);
                        NumMaxBagMano = mezzoCurrent.luggage ?? "0";
                        NumMaxPasseggeri = mezzoCurrent.seats ?? "0";
                        NumMaxBagStiva = mezzoCurrent.baggage ?? "0";
                    }
                }
            }
            NumSeggiolini = CurrentViaggio?.NumSeggiolini.ToString() ?? "0";
            Cdc = CurrentViaggio.cdc;
            Commessa = CurrentViaggio.Commessa;
            Campo2 = CurrentViaggio.Campo2;
            Campo4 = CurrentViaggio.Campo4;
            // Admin view: the client name comes from the company's client list, then the billing
            // fields are formatted as text. Imponibile is the amount with VAT removed: 110 at 10
            // percent gives 100.00. Setting it after AliquotaIva makes the setters recompute
            // ImportoNumber.
            if (AdminMode)
            {
                var clients = Task.Run(async () =>
                {
                    var clientiSearchModel = await ClientiAPIService.GetClientiByIdAzienda(CurrentViaggio.ID_Azienda.ToString());
                    return clientiSearchModel;
                }).Result;

                if (clients != null && clients.Any())
                {
                    var cliente = clients.FirstOrDefault(c => c.IdCliente.Equals(CurrentViaggio.ID_Cliente));
                    if (cliente != null) {
                        Cliente = cliente.RagioneSociale;
                    }
                }
                // The "00" pattern pads single digits, so a rate of 4 becomes "04", and a missing
                // rate becomes "00".
                AliquotaIva = String.Format("{0:00}", CurrentViaggio.AliquotaIva.GetValueOrDefault());
                Preventivo = String.Format("{0:0.00}", CurrentViaggio.Preventivo);
                Imponibile = String.Format("{0:0.00}", scorporoIva(CurrentViaggio.Importo.GetValueOrDefault(), CurrentViaggio.AliquotaIva));
                PrezzoCollaboratore = String.Format("{0:0.00}", CurrentViaggio.Commissione.GetValueOrDefault());

                DareAvere = CurrentViaggio.DareAvere;
                Avere = CurrentViaggio.Avere;
                // Admin saving is offered only for trips that are not awaiting acceptance, not
                // received and not concluded. Save-and-send also needs an assigned driver.
                IsSaveButtonAdminVisible = !DaAccettare && !CurrentViaggio.Ricevuto && ViaggioNonConcluso;
                if (CurrentViaggio.ID_Autista != null)
                {
                    IsSaveAndInviaButtonAdminVisible = !DaAccettare && !CurrentViaggio.Ricevuto && ViaggioNonConcluso;
                }
            }

            // Reads company information for the stored company. CurrentAzienda is set only when
            // the call succeeds, while later code reads CurrentAzienda.IDAzienda.Value.
            var aziendaid = "1";
            var az = UserPersistence.GetStoredAzienda();
            aziendaid = az.Id.ToString();
            var aziendaResponse = Task.Run(async () =>
            {
                var infoResponse = await ViaggiAPIService.GetAziendaInfo(aziendaid);
                return infoResponse;
            }).Result;
            if (aziendaResponse.success)
            {
                CurrentAzienda = JsonConvert.DeserializeObject<Azienda>(aziendaResponse.payload.ToString());
            }
            // For trips that came from a collaborator, the communication is looked up by the
            // partner's trip and company IDs; otherwise by this trip's own IDs.
            string idViaggioComunicazione = CurrentViaggio.ID_Collaboratore == null ? CurrentViaggio.IDViaggio.ToString() : CurrentViaggio.ID_Viaggio_Collaboratore.ToString();
            string idAziendaComunicazione = CurrentViaggio.ID_Collaboratore == null ? CurrentViaggio.ID_Azienda.ToString() : CurrentViaggio.ID_Collaboratore.ToString();

            var comunicazioneText = Task.Run(async () =>
            {
                var comunicazione = await ViaggiAPIService.GetComunicazione(idViaggioComunicazione, idAziendaComunicazione, CurrentAzienda.IDAzienda.Value.ToString());
                return comunicazione;
            }).Result;
            // The communication shows only to admins and drivers on unfinished trips. The re-show
            // icon lets them open it again after PresaVisioneViaggio hides it.
            ShowIconReshowComunicazioneViaggio = !String.IsNullOrWhiteSpace(comunicazioneText) && ((AdminMode || AutistaMode) && ViaggioNonConcluso);
            if (AdminMode || AutistaMode)
            {
                if (ViaggioNonConcluso)
                {
                    ComunicazioneText = FillHtmlWithViewport(comunicazioneText);
                    ShowComunicazioneViaggio = !String.IsNullOrWhiteSpace(comunicazioneText);
                }
            }
        }

        private void ReshowComunicazioneViaggio()
        {
            // Only changes visibility. The text loaded by LoadViaggioInfo stays as it is.
            ShowComunicazioneViaggio = true; 
        }

        private void PresaVisioneViaggio()
        {
            ShowComunicazioneViaggio = false;
        }

        private decimal getImportoViaggio(bool fromUpdate = false)
        {
            // A trip with no Importo gives 0. In confirmation mode VAT is added for non-company
            // users: 100 at 10 percent gives 110. In client mode VAT is added after a save;
            // otherwise company users see the stored value and others see it rounded to a whole
            // number with midpoints to even, so 109.6 gives 110 and 110.5 gives 110. Admin and
            // other modes use the stored value.
            decimal result = 0;
            if (CurrentViaggio.Importo.HasValue)
            {
                switch (RiepilogoViaggioMode)
                {
                    case RiepilogoViaggioMode.RiepilogoEConferma:
                        result = isCompanyUser ? CurrentViaggio.Importo.GetValueOrDefault() : applyPriceIva(CurrentViaggio.Importo, CurrentViaggio.AliquotaIva);
                        break;
                    case RiepilogoViaggioMode.RiepilogoEConfermaAdmin:
                        result = CurrentViaggio.Importo.Value;
                        break;
                    case RiepilogoViaggioMode.RiepilogoAdmin:
                        result = CurrentViaggio.Importo.Value;
                        break;
                    case RiepilogoViaggioMode.RiepilogoCliente:
                        result = fromUpdate ? applyPriceIva(CurrentViaggio.Importo, CurrentViaggio.AliquotaIva) : (isCompanyUser ? CurrentViaggio.Importo.Value : Math.Round(CurrentViaggio.Importo.Value, 0));
                        break;
                    default:
                        result = CurrentViaggio.Importo.Value;
                        break;
                }
            }
            return result;
        }

        private async Task BackButton()
        {
            // A visible client save button means unsaved edits, so leaving asks for confirmation.
            // Declining keeps the page open.
            if (this.IsSaveButtonVisible)
            {
                var res = await UserDialogs.Instance.ConfirmAsync(Catalog.GetValue("BackViaggioUpdateAlertBodyText"), Catalog.GetValue("BackViaggioUpdateAlertTitleText"));
                if (res)
                {
                    await Navigator.PopAsync(true);
                }
            }
            else
            {
                await Navigator.PopAsync(true);
            }
        }

        private string FillHtmlWithViewport(string note)
        {
            // Wraps fragments in a page with a device-width viewport so the web views do not
            // render them zoomed out. The fragment is inserted as it is, with no escaping.
            return "<html><head><meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1' ></head><body>" + note + "</body></html>";
        }

        private async Task GoToReport()
        {
            // The report can be opened for 24 hours after the end time: a trip that ended
            // yesterday at 10:00 can be reported until 10:00 today. A trip without an end time
            // always gets the alert. The trip is written to storage before the report page is
            // pushed.
            if (CurrentViaggio.DataFine.HasValue && CurrentViaggio.DataFine.Value.AddHours(24) > DateTime.Now)
            {
                ViaggioPersistence.SaveViaggio(CurrentViaggio);
                await Navigator.PushAsync(Build.ViewModel(() => new ReportAutistaPageViewModel(isAdmin, isAdmin)));
            }
            else
            {
                await UserDialogs.Instance.AlertAsync(Catalog.GetValue("CannotModifyReportSAlertText"));
            }
        }

        private async Task GoToAssegnaAutista()
        {
            // The trip is written to storage before the driver-assignment page is pushed.
            ViaggioPersistence.SaveViaggio(CurrentViaggio);
            await Navigator.PushAsync(Build.ViewModel(() => new AssegnaAutistaPageViewModel()));
        }

        private async Task GoToCondividi()
        {
            // Sharing to the marketplace needs a certified company. CurrentAzienda must have been
            // loaded by LoadViaggioInfo.
            if (CurrentAzienda.Certified.GetValueOrDefault())
            {
                ViaggioPersistence.SaveViaggio(CurrentViaggio);
                await Navigator.PushAsync(Build.ViewModel(() => new MarketplacePricePageViewModel()));
            }
            else
            {
                await Navigator.PushAsync(Build.ViewModel(() => new OopsPageViewModel(Catalog.GetValue("NotCertifiedTitle"), Catalog.GetValue("NotCertifiedSubTitle"), string.Empty, null, false)));
            }
        }

        private async Task CambiaStatusFatturato()
        {
            using (UserDialogs.Instance.Loading("", null, null, true))
            {
                // Marking a trip as invoiced also marks it ready to invoice, so both buttons are
                // hidden after the save.
                CurrentViaggio.ProntoFattura = true;
                CurrentViaggio.Fatturato = true;
                await this.saveViaggioAndReloadInfo();
                this.ShowProntoDaFatturare = false;
                this.ShowFatturato = false;
            }
        }

        private async Task CambiaStatusProntoDaFatturare()
        {
            using (UserDialogs.Instance.Loading("", null, null, true))
            {
                CurrentViaggio.ProntoFattura = true;
                await this.saveViaggioAndReloadInfo();
                this.ShowProntoDaFatturare = false;
            }
        }

        private async Task saveViaggioAndReloadInfo()
        {
            // The admin save is sent the amount without VAT, converted through
            // CheckAndExchangeImportoEuro with the trip's currency fields. For example, 110 at 10
            // percent is sent as 100. Importo must have a value here.
            var importoConIva = CurrentViaggio.Importo;
            var importo = scorporoIva(CurrentViaggio.Importo.Value, CurrentViaggio.AliquotaIva);

            CurrentViaggio.Importo = CurrencyHelper.CheckAndExchangeImportoEuro(importo, CurrentViaggio.ValutaRichiesta, CurrentViaggio.CambioValutaListino, CurrentViaggio.ValutaListino, CurrentViaggio.CambioValutaDaEuro);
            var vm = new ViaggioVM(CurrentViaggio.IDViaggio);
            await vm.Initialize();
            vm.ViaggioItem = this.CurrentViaggio;
            await vm.SaveViaggioAdmin();
            // The trip shown keeps its amount with VAT, so a second change of status takes the VAT
            // out once only.
            CurrentViaggio.Importo = importoConIva;
        }

        private async Task NexiPayment()
        {
			// Asks for confirmation in a popup, then calls the payment API synchronously with the
			// trip and company IDs. Success closes this page after the user taps OK; failure only
			// shows a message.
			await this.OpenPopupAskPage("Si vuole procedere con il pagamento?", new List<string> { Catalog.GetValue("YesLabel"), Catalog.GetValue("NoLabel") }, async (res) => {
				if (res.Equals(Catalog.GetValue("YesLabel")))
				{
					var paid = PaymentAPIService.NexiDoFromViaggio(CurrentViaggio.IDViaggio, CurrentViaggio.ID_Azienda);
					if (paid) {
						await this.OpenPopupAskPage("Pagamento avvenuto con successo", new List<string> { "OK" }, async (resok) => {
							await Navigator.PopAsync(false);
                        });
                    } else {
                        await this.OpenPopupAskPage("Pagamento NON avvenuto. Contattare la sede.", new List<string> { "OK" }, async (resok) => {
                        });
                    }
				}
			});
        }

        private async Task UpdateViaggioStatus()
        {
            // Advances the trip to ProssimoStatoEnum. The final step instead opens the report page
            // through continueUpdateStatusViaggioTerminato. Any exception, including one from the
            // API calls, ends in a generic alert.
            try
            {
                if (CurrentViaggio.ProssimoStatoEnum != ViaggiStatus.Terminato)
                {
                    bool result = await ViaggiAPIService.UpdateStatusViaggio(CurrentViaggio.IDViaggio, CurrentViaggio.ID_Azienda, CurrentViaggio.ProssimoStatoEnum);
                    if (result)
                    {
                        var azienda = UserPersistence.GetStoredAzienda();
                        // Falls back to company 1 when no company is stored.
                        var aziendaId = 1;
                        if (azienda != null)
                            aziendaId = azienda.Id;
                        Location location = null;
                        // The location lookup gets one second. A timeout or permission error is
                        // ignored, and the reading is then sent with the current UTC time and no
                        // coordinates.
                        try
                        {
                            location = await Geolocation.GetLocationAsync(new GeolocationRequest { Timeout = new TimeSpan(0, 0, 1) });
                        }
                        catch (Exception e) { }
                        if (location != null)
                        {
                            // Old and new states are read from CurrentViaggio before it is
                            // refreshed below, so they describe the change that was just
                            // requested.
                            GeolocationItem itemGeolocation = new GeolocationItem {
                                            Lat = location.Latitude.ToString(),
                                            Lng = location.Longitude.ToString(),
                                            Alt = location.Altitude.ToString(),
                                            Vel = location.Speed.ToString(),
                                            UTC = location.Timestamp.UtcDateTime,
                                            IdViaggio = CurrentViaggio.IDViaggio,
                                            OldStatoViaggio = CurrentViaggio.Stato,
                                            NewStatoViaggio = CurrentViaggio.ProssimoStato
                            };
                            await RilevazionePresenzeAPIService.InsertRilevamento(itemGeolocation, aziendaId);
                        }
                        else
                        {
                            GeolocationItem itemGeolocation = new GeolocationItem
                            {
                                UTC = DateTime.UtcNow,
                                IdViaggio = CurrentViaggio.IDViaggio,
                                OldStatoViaggio = CurrentViaggio.Stato,
                                NewStatoViaggio = CurrentViaggio.ProssimoStato
                            };
                            await RilevazionePresenzeAPIService.InsertRilevamento(itemGeolocation, aziendaId);
                        }
                        // The trip is fetched again so the next state and flags come from the
                        // server, then stored, and the button text is recomputed. A concluded trip
                        // gets empty text, which hides the button.
                        ViaggiModel viaggio = await ViaggiAPIService.GetViaggio(CurrentViaggio.IDViaggio, CurrentViaggio.ID_Azienda);
                        CurrentViaggio = viaggio;
                        ViaggioPersistence.SaveViaggio(viaggio);
                        Status = ViaggiStatusHelper.GetStatusViaggio(this.CurrentViaggio);
                        Stato = Catalog.GetValue(CurrentViaggio.Stato);
                        ButtonAutistaText = getButtonTextByStatus(CurrentViaggio);
                        ShowUpdateButton = !string.IsNullOrWhiteSpace(this.ButtonAutistaText);
                        if (this.Status == ViaggiStatus.InCorso)
                        {
                            ViaggioPersistence.SaveViaggio(CurrentViaggio);
                        }
                    }
                }
                else
                {
                    // dobbiamo rimandarlo sulla pagina dello status finale 
                    await continueUpdateStatusViaggioTerminato();
                }
            }
            catch
            {
                await UserDialogs.Instance.AlertAsync(Catalog.GetValue("GenericErrorTripUpdate"));
            }
        }

        private async Task continueUpdateStatusViaggioTerminato()
        {
            ViaggioPersistence.SaveViaggio(CurrentViaggio);
            await Navigator.PushAsync(Build.ViewModel(() => new ReportAutistaPageViewModel(false, true)));
        }

        public string getButtonTextByStatus(ViaggiModel viaggio){
            // The checks run in this order. A concluded trip gets no text whatever its other
            // flags, and a trip in progress offers ending before the driver-confirmed check is
            // reached.
            if (viaggio.Concluso)
            {
                return string.Empty;
            }
            if (viaggio.InCorso)
            {
                return Catalog.GetValue("ViaggioStatusButtonTermina");
            }
            if (viaggio.ViaggioConfermatoAutista)
            {
                return Catalog.GetValue("ViaggioStatusButtonInizia");
            }
            return Catalog.GetValue("ViaggioStatusButtonConferma");
        }

        private void UpdateMap()
        {
			// Builds the map page address with the user's company ID. An unchanged trip is
			// referenced by its ID; an edited one sends the coordinates held in memory instead.
			var aziendaid = this.CurrentUser.idazienda;
            string mapUrl = Globals.MelbetraViaggiAPIUrl + "/Map?";
            if (!CurrentViaggio.Equals(ViaggioTemp))
            {
                if (this.CurrentViaggio.Origin != null)
                {
                    // Commas become dots so that cultures with comma decimals still produce values
                    // like 45.46 rather than 45,46.
                    var latOrigin = CurrentViaggio.Origin.Latitude.ToString().Replace(",", ".");
                    var lngOrigin = CurrentViaggio.Origin.Longitude.ToString().Replace(",", ".");
                    mapUrl += "originlat=" + latOrigin + "&originlng=" + lngOrigin;
                }
                // Destination coordinates and the departure timestamp are added only when TD is
                // 57.
                if (this.CurrentViaggio.TD == 57)
                {
                    if (this.CurrentViaggio.Destination != null)
                    {
                        var latDestination = CurrentViaggio.Destination.Latitude.ToString().Replace(",", ".");
                        var lngDestination = CurrentViaggio.Destination.Longitude.ToString().Replace(",", ".");
                        var sep = "";
                        if (CurrentViaggio.Origin != null)
                        {
                            sep = "&";
                        }
                        mapUrl = mapUrl + sep + "destlat=" + latDestination + "&destlng=" + lngDestination;
                        // Seconds since 1970 UTC for the departure time, as computed by
                        // DateTimeToTimestamp.
                        var timestamp = this.DateTimeToTimestamp(CurrentViaggio.Data);
                        if (timestamp != null)
                        {
                            sep = "&";
                            mapUrl = mapUrl + sep + "timestamp=" + timestamp;
                        }
                    }

                }
                // The separator before os depends on whether a coordinate parameter is in the
                // address.
                if (this.CurrentViaggio.Origin != null || this.CurrentViaggio.Destination != null)
                {
                    mapUrl = mapUrl + "&os=" + Globals.DeviceOs + "&idazienda=" + aziendaid;
                }
                else
                {
                    mapUrl = mapUrl + "os=" + Globals.DeviceOs + "&idazienda=" + aziendaid;
                }
            }
            else
            {
                mapUrl += string.Format("idviaggio={0}&os={1}&idazienda={2}", this.CurrentViaggio.IDViaggio, Globals.DeviceOs, aziendaid);
            }
            MapUrl = mapUrl;
        }

        private void UpdateImporto()
        {
            // Asks the server for prices on a copy of the edited trip and picks the entry for the
            // trip's category. Preventivo and Importo get the per-unit total: 300 with Quantity 3
            // gives 100, and a Quantity of 0 divides by 1. An empty list leaves the amounts
            // unchanged.
            var request = buildCostRequest();
            var calcResponse = new ViaggiResponse { success = false };
            // CurrentAzienda must have been loaded by LoadViaggioInfo, because its IDAzienda value
            // is read here.
            calcResponse = ViaggiAPIService.CalculateViaggio(request, CurrentAzienda.IDAzienda.Value.ToString());

            List<PreventivoModel> result = getMezziListFromResponse(calcResponse);
            if (result?.Any() == true)
            {
                var _mezzoCurrent = result.FirstOrDefault(m => m.tipomezzo.id.Equals(CurrentViaggio.Categoria));
                CurrentViaggio.Preventivo = ((_mezzoCurrent.totale / (CurrentViaggio.Quantity > 0 ? CurrentViaggio.Quantity : 1))).ToString();
                CurrentViaggio.Importo = _mezzoCurrent.totale / (CurrentViaggio.Quantity > 0 ? CurrentViaggio.Quantity : 1);
                CurrentViaggio.Categoria = _mezzoCurrent.tipomezzo.id;
                CurrentViaggio.CatMezzo = _mezzoCurrent.tipomezzo.id;
                decimal importoWithIva = getImportoViaggio(true);
                // The admin summary shows the amount without VAT, using the rate that comes with
                // the price entry.
                ImportoTotale = RiepilogoViaggioMode == RiepilogoViaggioMode.RiepilogoAdmin ? scorporoIva(importoWithIva, _mezzoCurrent.AliquotaIva) : importoWithIva;

				Importo = Melbetra.Helpers.CurrencyHelper.GetCurrencySymbol(CurrentViaggio.ValutaRichiesta) + ' ' + String.Format("{0:#.00}", ImportoTotale);
				
                // Admins get the new amount in Imponibile and Preventivo, and setting Imponibile
                // recomputes ImportoNumber. Other modes recompute partner points instead.
                if (AdminMode)
				{
                    string preventivo = String.Format("{0:0.00}", CurrentViaggio.Importo.GetValueOrDefault());
                    this.Imponibile = preventivo;
					this.Preventivo = preventivo;
                }
                else
                {
                    // When settings are missing, the multiplier defaults to 5, or to 2 for the
                    // third partner. A multiplier of 5 on 100 plus 10 percent VAT in confirmation
                    // mode gives 550 points.
                    int partnerMultiplier = 5;
                    if (PartnerName == "MilleMiglia")
                    {
                        partnerMultiplier = SettingsPersistence.GetMilleMigliaSettings()?.MilleMigliaMultiplier ?? 5;
                    }
                    else if (PartnerName.Equals("Volare"))
					{
                        partnerMultiplier = SettingsPersistence.GetVolareSettings()?.VolareMultiplier ?? 2;
					}
                    else
					{
						partnerMultiplier = SettingsPersistence.GetFlyingBlueSettings()?.FlyingBlueMultiplier ?? 5;
                    }
                    this.partnerPointsforTripNumber = Math.Round((decimal)partnerMultiplier * ((RiepilogoViaggioMode == RiepilogoViaggioMode.RiepilogoEConferma ? applyPriceIva(CurrentViaggio.Importo.Value, CurrentViaggio.AliquotaIva) : CurrentViaggio.Importo.Value)));
                    this.PartnerPointsforTrip = partnerPointsforTripNumber.ToString();
                }
            }
        }

        private string DateTimeToTimestamp(DateTime dt)
        {
            // The epoch start has no kind, so only the input is converted to UTC. 1970-01-01
            // 00:01:00 UTC gives "60", rounded to whole seconds.
            var epochStartDate = new DateTime(1970, 1, 1);
            var ts  = (int) Math.Round(dt.ToUniversalTime().Subtract(epochStartDate).TotalSeconds, 0);
            return ts.ToString();
        }

        public override async Task Appearing()
		{
            // Runs on every appearance. The order matters: the trip is reread from storage,
            // CheckChanges compares it with ViaggioTemp to set HasUpdates, and only then does
            // LoadViaggioInfo use that flag. Mode-specific and network-backed sections follow.
            await base.Appearing();
			FirebaseTrackerService.SendEvent("Azione Viaggio - Riepilogo");
            var directpayment = PaymentAPIService.CheckDirect(CurrentViaggio.ModalitaPagamento);
            // bool.Parse accepts only "true" or "false" text, in any case, and throws on anything
            // else. The payment counts as direct only when the check succeeded with such a
            // payload.
            isDirectPayment = directpayment?.success == true && directpayment.payload != null && bool.Parse(directpayment.payload.ToString());
            CurrentViaggio = ViaggioPersistence.GetStoredViaggio();
            CheckChanges();
            LoadViaggioInfo();
            // Repeats the passenger and phone defaults from LoadViaggioInfo. They take effect only
            // if the fields are still blank.
            string passeggero = string.Empty;
            if (!AutistaMode)
            {
                passeggero = String.IsNullOrEmpty(CurrentViaggio.Passeggero) ? CurrentUser.name + " " + CurrentUser.surname : CurrentViaggio.Passeggero;
            }
            else
            {
                for (int i = 0; i < CurrentViaggio.Passeggeri.Count; i++)
                {
                    passeggero = passeggero + CurrentViaggio.Passeggeri[i].ViaggiPasseggeri.Passeggero + "; ";
                }
            }
            if (String.IsNullOrWhiteSpace(Passeggero))
            {
                Passeggero = passeggero;
            }
            if (String.IsNullOrWhiteSpace(Telefono))
            {
                Telefono = string.IsNullOrEmpty(CurrentViaggio.CellularePasseggero) ? CurrentUser.phone : CurrentViaggio.CellularePasseggero;
            }
            CodicePrenotazione = CurrentViaggio.NumeroProgressivo;
            IsTour = CurrentViaggio.IsTour;
            if (IsTour)
            {
                DescrizioneTour = CurrentViaggio.Descrizione;
            }
            IsCarRental = CurrentViaggio.IsCarRental;
            IsCarPooling = CurrentViaggio.IsCarPooling;
            IsAggiungiPasseggeroVisible = IsCarRental || IsCarPooling;
            IsTransOrDispoOrPooling = CurrentViaggio.IsTransfer || CurrentViaggio.IsDispo || CurrentViaggio.IsCarPooling;
            BookingMode = CurrentViaggio.BookingMode;

            // Rental and pooling bookings start the passenger count at one.
            if (IsCarRental || IsCarPooling)
            {
                this.NumeroPersone = "1";
            }

            // Included kilometres cover each started day. From day 1 at 10:00 to day 3 at 09:00
            // the difference is 1 day 23 hours, so Days is 1, the increment makes it 2, and the
            // per-day value is doubled.
            if (!string.IsNullOrEmpty(this.DataFine) && !string.IsNullOrEmpty(this.OraFine) && IsCarRental)
            {
                var diff = (CurrentViaggio.DataFine??new DateTime()) - (CurrentViaggio.Data);
                var days = diff.Days;
                var kmPerDay = await MelbetraWS.GetKmPerDayRental("1");
                var kmIncl = kmPerDay * ++days;
                this.KmInclusi = kmIncl.ToString();
            }
            if (AdminMode)
            {
                Status = ViaggiStatusHelper.GetStatusViaggio(CurrentViaggio);
                Stato = Catalog.GetValue(CurrentViaggio.Stato);

                // Payment modes from the dropdown service become the list SelectMetodoDiPagamento
                // offers. All of them are marked as non-personal.
                var metodiPagLista = await MelbetraWS.GetModPagamentoDD();
                metodiPagamento = metodiPagLista.Select<DropDownModule, MetodoPagamentoModel>(m => new MetodoPagamentoModel() { Id = m.ID, Description = m.Desc, IsPersonal = false }).ToList();

                // Admins get the report for concluded trips, and for unshared trips in progress.
                // Billing sections depend on direct payment and on TD being 2.
                ShowReportButton = CurrentViaggio.Concluso || (!ViaggioCondiviso && CurrentViaggio.InCorso);
                this.ShowPrezzoCollaboratore = !isDirectPayment;
                ShowAvere = !isDirectPayment && CurrentViaggio.TD == 2;
                ShowDare = CurrentViaggio.TD == 2;
                ShowAvereRicevuto = CurrentViaggio.TD == 2;
                ShowDareRicevuto = isDirectPayment || CurrentViaggio.TD == 2;
            }
            if (AutistaMode)
            {
                Telefono = CurrentViaggio.CellularePasseggero;
                ContactName = CurrentViaggio.Passeggero;
                Status = ViaggiStatusHelper.GetStatusViaggio(CurrentViaggio);
                Stato = Catalog.GetValue(CurrentViaggio.Stato);
                // ShowTotale changes only when the payment check itself succeeded; otherwise it
                // keeps its earlier value.
                if (directpayment?.success == true)
                {
                    ShowTotale = isDirectPayment;
                }
                ButtonAutistaText = getButtonTextByStatus(CurrentViaggio);
                ShowUpdateButton = !string.IsNullOrWhiteSpace(ButtonAutistaText);
                // The report button is the alternative to the status button. It is then forced off
                // once the trip is ready to invoice, and on for concluded trips not yet ready,
                // which also asks whether the payment button applies. A null ProntoFattura keeps
                // the earlier choice.
                ShowReportButton = !ShowUpdateButton;
                if (CurrentViaggio.Concluso && CurrentViaggio.ProntoFattura == true)
                {
                    ShowReportButton = false;
                }
                if (CurrentViaggio.Concluso && CurrentViaggio.ProntoFattura == false)
                {
                    ShowReportButton = true;
                    this.ShowNexiPayment = PaymentAPIService.GetShowNexiButton(CurrentViaggio.IDViaggio, CurrentViaggio.ID_Azienda);
                }
            }
            else
            {
                // Clients always see the total; admins see it only on received trips.
                ShowTotale = !AdminMode || (AdminMode && CurrentViaggio.Ricevuto);
                if (!string.IsNullOrWhiteSpace(successToastText))
                {
                    UserDialogs.Instance.Toast(new ToastConfig(successToastText));
                    successToastText = string.Empty;
                }
                // For partner trips, admins get a command that opens the partner company's contact
                // details. It is created only when the company lookup succeeds.
                if (AdminMode && CurrentViaggio.ID_Collaboratore != null)
                {
                    var aziendaResponse = await ViaggiAPIService.GetAziendaInfo(CurrentViaggio.ID_Collaboratore.Value.ToString());
                    if (aziendaResponse.success)
                    {
                        var azienda = JsonConvert.DeserializeObject<Azienda>(aziendaResponse.payload.ToString());
                        OpenAziendaInfoCommand = ReactiveCommand.CreateFromTask(async () =>
                        {
                            await this.OpenAziendaInfo(azienda);
                        });
                    }
                }
            }
            // Outside the client confirmation page, or for admin users, the note, passenger count
            // and luggage come from the stored trip, and the map address is rebuilt.
            if (RiepilogoViaggioMode != RiepilogoViaggioMode.RiepilogoEConferma  || isAdmin)
            {
                if (string.IsNullOrWhiteSpace(Note))
                {
                    Note = CurrentViaggio.DescrizioneViaggio;
                }
                NumeroPersone = CurrentViaggio.NumeroPersone;
                if (!String.IsNullOrEmpty(this.CurrentViaggio.Spieg_extra))
                {
                    // The first two runs of digits in Spieg_extra become the hold and hand counts,
                    // so "2 hold, 1 hand" gives "2" and "1". With a single number, the hand count
                    // keeps its current value.
                    var matches = Regex.Matches(this.CurrentViaggio.Spieg_extra, "[0-9]+");
                    if (matches != null && matches.Count > 0)
                    {
                        this.NumeroBagagliStiva = matches[0].Value;
                        if (matches.Count > 1)
                        {
                            this.NumeroBagagliMano = matches[1]?.Value ;
                        }
                    }
                    else 
                    {
                        this.NumeroBagagliStiva = String.Empty;
                        this.NumeroBagagliMano = String.Empty;
                    }
                }
                else 
                {
                    this.NumeroBagagliStiva = String.Empty;
                    this.NumeroBagagliMano = String.Empty;
                }
                if (ShowMappa)
                {
                    UpdateMap();
                }
            }

            // Client modes reprice an edited trip, then apply any credit and compute partner
            // points.
            if (!AutistaMode && !AdminMode)
            {
                if (!this.CurrentViaggio.Equals(this.ViaggioTemp))
                {
                    UpdateImporto();
                }

                var creditoResp = await APIService.GetCredito(new CreditRequest { idazienda = CurrentViaggio.ID_Azienda.ToString(), idcliente = CurrentViaggio.ID_Cliente.ToString()});
                if (creditoResp?.success == true)
                {
                    var credito = JsonConvert.DeserializeObject<CreditModel>(creditoResp.payload.ToString());
                    if (credito.Importo > 0 && RiepilogoViaggioMode == RiepilogoViaggioMode.RiepilogoEConferma)
                    {
                        // Credit is capped at the amount plus 10 percent. With credit 50 on 100 at
                        // 10 percent VAT, Credito is 50 and totals is 60. ImportoTotale becomes
                        // 54.55 for company users and 60 for others, and the stored amount becomes
                        // 54.55 before conversion.
                        Credito = Math.Min(credito.Importo, CurrentViaggio.Importo.GetValueOrDefault() * 1.1m);
                        HasCredito = true;
                        decimal totals = applyPriceIva(CurrentViaggio.Importo, CurrentViaggio.AliquotaIva) - Credito;
                        // The cap uses a fixed 10 percent, so a lower rate can push the total
                        // below zero. With credit 200 on 100 at 4 percent, Credito is 110 and
                        // totals is −6, so both the total and the stored amount become 0.
                        if (totals < 0)
                        {
                            ImportoTotale = 0;
                            CurrentViaggio.Importo = 0;
                        }
                        else
                        {
                            // When ImportoTotale is already 0, the stored amount is left
                            // unchanged.
                            if (ImportoTotale > 0)
                            {
                                decimal importoScorporato = Math.Round(scorporoIva(totals, CurrentViaggio.AliquotaIva), 2);
                                ImportoTotale = this.isCompanyUser || AdminMode ? importoScorporato : totals;
                                CurrentViaggio.Importo = CurrencyHelper.CheckAndExchangeImportoEuro(importoScorporato, CurrentViaggio.ValutaRichiesta, CurrentViaggio.CambioValutaListino, CurrentViaggio.ValutaListino, CurrentViaggio.CambioValutaDaEuro);
                            }
                        }
                    }
                }

                // Points are computed on the amount after any credit was applied above, with VAT
                // added in confirmation mode.
                int partnerMultiplier = 5;
                if (PartnerName == "MilleMiglia")
                {
                    partnerMultiplier = SettingsPersistence.GetMilleMigliaSettings()?.MilleMigliaMultiplier ?? 5;
                }
                else if (PartnerName.Equals("Volare"))
                {
                    partnerMultiplier = SettingsPersistence.GetVolareSettings()?.VolareMultiplier ?? 2;
                }
                else
                {
                    partnerMultiplier = SettingsPersistence.GetFlyingBlueSettings()?.FlyingBlueMultiplier ?? 5;
                }
                this.partnerPointsforTripNumber = Math.Round((decimal)partnerMultiplier * ((RiepilogoViaggioMode == RiepilogoViaggioMode.RiepilogoEConferma ? applyPriceIva(CurrentViaggio.Importo.Value, CurrentViaggio.AliquotaIva) : CurrentViaggio.Importo.Value)));
                this.PartnerPointsforTrip = partnerPointsforTripNumber.ToString();
            }

            if (ShowContactView)
            {
                using (UserDialogs.Instance.Loading("", null, null, true))
                {
                    // The loading dialog is shown for at least 200 ms before the lookups start.
                    await Task.Delay(200);
                    // For a regular driver, the phone prefers the mobile over the landline, the
                    // call command makes the same choice, and the photo name switches to the
                    // driver ID, or 0 when the driver is not found. An occasional driver gets no
                    // phone, no call command and no photo.
                    if (!AutistaMode && string.IsNullOrWhiteSpace(CurrentViaggio.AutistaOccasionale))
                    {
                        var autista = await AutistiAPIService.GetAutistaById(CurrentViaggio.ID_Autista.ToString());
                        var tel = autista?.Telefono;
                        var cel = autista?.Cellulare;
                        this.ContactPhoneNumber = string.IsNullOrEmpty(cel) ? tel : cel;

                        this.PhoneToContactCommand = ReactiveCommand.Create(() =>
                        {
                            if (string.IsNullOrEmpty(cel))
                            {
                                this.MakeCall(tel);
                            }
                            else
                            {
                                this.MakeCall(cel);
                            }
                        });
                        this.photoContactProfileName = FormatStringForPhotoName(autista?.IDAutista??0, false);
                    }
                    else if (!String.IsNullOrWhiteSpace(CurrentViaggio.AutistaOccasionale))
                    {
                        this.ContactPhoneNumber = String.Empty;
                        this.PhoneToContactCommand = null;
                        this.photoContactProfileName = String.Empty;
                    }
                    // The plate is looked up by ID_Mezzo and shown in upper case; a failed lookup
                    // clears it. The model text comes from the trip.
                    if (CurrentViaggio.Mezzo != null)
                    {
                        var responseMezzo = await ViaggiAPIService.GetTargaForMezzo(CurrentViaggio.ID_Mezzo.ToString());
                        if (responseMezzo.success)
                        {
                            this.MezzoTarga = responseMezzo.payload.ToString().ToUpper();
                        }
                        else 
                        {
                            this.MezzoTarga = "";
                        }
                        ShowMezzo = true;
                        this.MezzoModello = CurrentViaggio.Mezzo;
                    }
                    else {
                        ShowMezzo = false;
                    }

                    if (ShowContactView)
                    {
                        if (!AutistaMode)
                        {
                            // Non-driver modes check that "<name>.jpg" exists in storage before
                            // asking for its address. Driver mode uses the photo named on the
                            // driver record, which is read without a null check.
                            var imagePathExists = await AzureStorageService.CheckPhotoExists(this.photoContactProfileName + ".jpg");
                            if (imagePathExists)
                            {
                                var imageUri = AzureStorageService.GetPhoto(this.photoContactProfileName + ".jpg");
                                if (!string.IsNullOrWhiteSpace(imageUri))
                                {
                                    this.ImageProfileContactPath = imageUri;
                                }
                            }
                        }
                        else if(CurrentViaggio.ID_Autista != null)
                        {
                            var autista = await AutistiAPIService.GetAutistaById(CurrentViaggio.ID_Autista.Value.ToString());
                            if (!string.IsNullOrWhiteSpace(autista.FotoAutista))
                            {
                                var driverImagePath = AzureStorageService.GetPhoto(autista.FotoAutista);
                                if (!string.IsNullOrWhiteSpace(driverImagePath))
                                {
                                    this.ImageProfileContactPath = driverImagePath;
                                }
                            }

                        }
                    }
                }
            }

            // The expand icons for long flight and note text show only outside edit mode.
            this.ShowIconOpenInfoExtendedVoloTreno = !EditableItems.EditMode && !string.IsNullOrWhiteSpace(NumeroTrenoVolo);
            this.ShowIconOpenInfoExtendedNote = !EditableItems.EditMode && !string.IsNullOrWhiteSpace(Note);

            // After edits, the departure address is geocoded again, and for TD 57 the destination
            // too. The first result sets both the coordinate objects and the decimal fields, and
            // the trip is stored so other pages see the new coordinates.
            if (ViaggioModified && (EditableItems.EditMode || this.AutistaMode))
            {
                    var replyString = await ViaggiAPIService.ReverseGeocoding(Globals.GoogleAPI_from, CurrentViaggio.Partenza);
                    if (replyString != null)
                    {
                        var reply = JsonConvert.DeserializeObject<GeocodeResponse>(replyString);
                        var firstOriginResult = reply?.Results?.FirstOrDefault();
                        if (firstOriginResult != null)
                        {
                            CurrentViaggio.Origin = firstOriginResult.Geometry.Location;
                            CurrentViaggio.PuntoPartenzaLat = (decimal)CurrentViaggio.Origin.Latitude;
                            CurrentViaggio.PuntoPartenzaLong = (decimal)CurrentViaggio.Origin.Longitude;
                        }
                    }
                    if (CurrentViaggio.TD == 57) { 
                    replyString = await ViaggiAPIService.ReverseGeocoding(Globals.GoogleAPI_to, CurrentViaggio.Destinazione);
                        if (replyString != null)
                        {
                            var reply = JsonConvert.DeserializeObject<GeocodeResponse>(replyString);
                            var firstDestinationResult = reply?.Results?.FirstOrDefault();
                            if (firstDestinationResult != null)
                            {
                                CurrentViaggio.Destination = firstDestinationResult.Geometry.Location;
                                CurrentViaggio.PuntoDestinazioneLat = (decimal)CurrentViaggio.Destination.Latitude;
                                CurrentViaggio.PuntoDestinazioneLong = (decimal)CurrentViaggio.Destination.Longitude;
                            }
                        }
                    }
                    ViaggioPersistence.SaveViaggio(CurrentViaggio); 
                
            }

            /* Mostra bottone invia ricevuta */
            canEmitReceipt = false;
            var response = await AziendeAPIService.GetConfigurazioneAddons(CurrentAzienda.IDAzienda.Value);
            canEmitReceipt = response?.Billy ?? false;
            if (canEmitReceipt)
            {
                if (AdminMode || AutistaMode)
                {
                    if (CurrentViaggio.Concluso && isDirectPayment)
                    {
                        alreadyEmitted = await BillyAPIService.CheckReceiptEmit(CurrentAzienda.IDAzienda.Value, CurrentViaggio.IDViaggio);
                        EmitReceiptButtonText = alreadyEmitted ? Catalog.GetValue("EmitReceiptButtonTextReinvia") : Catalog.GetValue("EmitReceiptButtonTextInvia");
                        ShowEmitReceiptButton = true;
                    }
                }
            }

            // Concluded trips reuse the driver's report label; other trips get the admin label.
            ButtonAdminReportText = CurrentViaggio.Concluso ? Catalog.GetValue("ButtonAutistaReportText") : Catalog.GetValue("ButtonAdminReportText");
        }

        /* Invio ricevuta fiscale */
        private bool isDirectPayment;
        private bool isAdmin;
        private bool alreadyEmitted;
        private bool canEmitReceipt;
        private async Task EmitReceipt()
		{
            // The recipient is the booking email when set. Otherwise it is the client email,
            // unless the user is a hotel account, in which case it is empty. IsHotel must be
            // "true" or "false" text for bool.Parse. The modal closes itself through the callback.
            var sendEmail = !string.IsNullOrWhiteSpace(CurrentViaggio.Email_Prenota)? CurrentViaggio.Email_Prenota : (!bool.Parse(CurrentUser.lrm.IsHotel) ? CurrentViaggio.Email_cliente : string.Empty);
            await Navigator.PushModalAsync(Build.ViewModel(() => new EmitReceiptViewModel(CurrentAzienda.IDAzienda.Value, CurrentViaggio.IDViaggio, sendEmail, async () =>
			{
				await Navigator.PopModalAsync();
			}, alreadyEmitted)));
		}
		
		private CalculateCostRequest buildCostRequest(){
            Registration reg = CurrentUser == null ? UserPersistence.GetStoredUser() : CurrentUser;
			var selectedvaluta = SettingsPersistence.GetCurrency();
            // Prices are computed on a clone whose ID is set to -1, so the stored trip ID is not
            // sent and CurrentViaggio is not changed by building the request. The user token and
            // the saved currency go with it.
            var viaggio = CurrentViaggio.Clone();
            viaggio.IDViaggio = -1;
            var calculateCostRequest = new CalculateCostRequest { viaggio = viaggio, 
                                                                    clienteid = CurrentViaggio.ID_Cliente, 
                                                                    aziendaid =  CurrentViaggio.ID_Azienda, 
                                                                    token = reg.lrm.access_token,
			                                                        nazionePickup =  viaggio.NazionePickup,
								                                    nazioneDropOff = viaggio.NazioneDropOff,
								                                    currency = selectedvaluta,
            };
            calculateCostRequest.InitPreventivo();
            return calculateCostRequest;
        }
		
        private List<PreventivoModel> getMezziListFromResponse(ViaggiResponse response){
            // The payload must be a JSON list of price entries. A null payload throws here through
            // ToString.
            var payloadString = response.payload.ToString();
            List<PreventivoModel> mezziList = JsonConvert.DeserializeObject<List<PreventivoModel>>(payloadString);
            return mezziList;
        }

        private decimal applyPriceIva(decimal? price, decimal? vat)
        {
            decimal result = 0;
            // A missing rate counts as 10 percent. 100 at rate 22 gives 122, 100 with no rate
            // gives 110, and a null price gives 0.
            var _vat = vat != null ? vat.Value / 100 : 0.10m;
            if (price != null)
            {
                result = price.Value + (price.Value * _vat);
            }
            return result;
        }

        private decimal calcolaTotale(decimal? price, decimal? iva)
		{
            decimal result = 0;
            // Unlike applyPriceIva, a missing rate gives 0 here instead of a default. 100 at 22
            // gives 122.
            if (price != null && iva != null)
            {
                result = price.Value + (price.Value * (iva.Value / 100));
            }
            return result;
        }

        private decimal scorporoIva(decimal price, decimal? vat){
            // Inverse of applyPriceIva for the same rate: 110 at 10 gives 100, and a missing rate
            // also counts as 10.
            var _vat = vat != null ? vat.Value : 10;
            return price * 100 / (100 + _vat);
        }

        private void CheckChanges()
        {
            try
            {
                // While the admin save button is visible, edits are not tracked and HasUpdates is
                // cleared. The else branch leaves IsSaveButtonVisible as it is, and
                // LoadViaggioInfo recomputes it. Exceptions are ignored.
                if (!IsSaveButtonAdminVisible && !this.CurrentViaggio.Equals(this.ViaggioTemp))
                {
                    HasUpdates = true;
                    IsSaveButtonVisible = HasUpdates && (EditableItems.EditMode && RiepilogoViaggioMode != RiepilogoViaggioMode.RiepilogoEConferma);
                }
                else
                {
                    HasUpdates = false;
                }
            }
            catch (Exception e)
			{
				//Just do nothing
			}
        }

        async Task EditViaggio(String type)
        {

            // "0" to "2" open the place, time and vehicle pages, "3" the passenger list, "5"
            // client selection, and "4" continues to payment without updating. For "3" and "5" the
            // trip is written to storage first. Any other code does nothing.
            switch (type)
            {
                case "0":
                    await Navigator.PushAsync(Build.ViewModel(() => new BookingWherePageViewModel(this.CurrentViaggio.BookingMode, EditableItems.EditMode, null, this.AdminMode)));
                    break;
                case "1":
                    await Navigator.PushAsync(Build.ViewModel(() => new BookingWhenPageViewModel(EditableItems.EditMode, false, AdminMode)));
                    break;
                case "2":
                    await Navigator.PushAsync(Build.ViewModel(() => new BookingSelezioneMezzoPageViewModel(EditableItems.EditMode, AdminMode)));
                    break;
                case "3":
                    ViaggioPersistence.SaveViaggio(this.CurrentViaggio);
                    await Navigator.PushModalAsync(Build.ViewModel(() => new ListaPasseggeriPageViewModel(AdminMode, true)));
                    break;
                case "4":
                    await SaveViaggio(false, RiepilogoViaggioMode != RiepilogoViaggioMode.RiepilogoCliente);
                    break;
				case "5":
                    ViaggioPersistence.SaveViaggio(this.CurrentViaggio);
                    await Navigator.PushAsync(Build.ViewModel(() => new BookingSelezioneClientePageViewModel(true)));
                    break;

            }
        }

        private async Task AnnullaViaggio()
        {
            bool result = true;
            // Admin users cancel without a confirmation prompt. The stored trip is discarded and
            // home becomes the new root, so back navigation cannot return here.
            if (!isAdmin)
            {
                result = await UserDialogs.Instance.ConfirmAsync(Catalog.GetValue("AskDeleteViaggio"), Catalog.GetValue("AskDeleteViaggioTitle"));
            }
            if (result)
            {
                ViaggioPersistence.DeleteStoredViaggio();
                await Navigator.SetNewRootAsync(Build.ViewModel(() => new HomePageViewModel("")));
            }
        }

        private async Task OpenAziendaInfo(Azienda azienda)
        {
            await Navigator.PushAsync(Build.ViewModel(() => new AziendaContactInfoViewModel(azienda)));
        }

        private async Task SaveViaggio(bool update = false, bool showPopupBagagli = true)
        {
            // A blank passenger count stops the save with an alert. Missing luggage counts trigger
            // a prompt outside car rental, for non-admins and when showPopupBagagli is set;
            // answering no saves nothing.
            if (String.IsNullOrWhiteSpace(NumeroPersone))
            {
                await UserDialogs.Instance.AlertAsync(Catalog.GetValue("ErrorCampiNonCompilati"));
            }
            else
            {
                if (
                    (
                        string.IsNullOrWhiteSpace(NumeroBagagliStiva) || string.IsNullOrWhiteSpace(NumeroBagagliMano)
                    ) && !IsCarRental && !isAdmin && showPopupBagagli
                )
                {
                    await this.OpenPopupAskPage(Catalog.GetValue("AskBagagliViaggio"), new List<string> { Catalog.GetValue("YesLabel"), Catalog.GetValue("NoLabel") }, async (res) => {
                        if (res.Equals(Catalog.GetValue("YesLabel")))
                        {
                            await GoNext(update);
                        }
                    });
                }
                else
                {
                    await GoNext(update);
                }
            }
        }

        private async Task GoNext(bool update)
        {
            // Note is reset to a blank, and replaced below with the child-seat warning when seats
            // are requested.
            this.CurrentViaggio.Note = " ";
            if (update)
            {
                // Line breaks become " <br>" so the description keeps them when shown as HTML.
                this.CurrentViaggio.DescrizioneViaggio = Note?.Replace(Environment.NewLine, " <br>");
            }
            else 
            {
                this.CurrentViaggio.DescrizioneViaggio = Note?.Replace(Environment.NewLine, " <br>");
            }
            // Importo must have a value here. It goes through CheckAndExchangeImportoEuro with the
            // trip's currency and exchange fields.
            this.CurrentViaggio.Importo = CurrencyHelper.CheckAndExchangeImportoEuro(CurrentViaggio.Importo.Value, CurrentViaggio.ValutaRichiesta, CurrentViaggio.CambioValutaListino, CurrentViaggio.ValutaListino, CurrentViaggio.CambioValutaDaEuro);
            this.CurrentViaggio.NumeroPersone = NumeroPersone;
            this.CurrentViaggio.Spieg_extra = String.Format(NoteBagagliText, NumeroBagagliStiva, NumeroBagagliMano);
            if (!AutistaMode)
            {
                this.CurrentViaggio.Passeggero = Passeggero;
                this.CurrentViaggio.CellularePasseggero = CellularePasseggero;
                this.CurrentViaggio.Nome_Cognome = Passeggero;
            }
            // Line breaks become " <br>" and then every tag is stripped, so "AZ1\n<b>T1</b>" ends
            // as "AZ1 T1".
            this.CurrentViaggio.IndicazioneVolo = Regex.Replace(NumeroTrenoVolo?.Replace(Environment.NewLine, " <br>") ?? String.Empty, "<.*?>", String.Empty);
            // Keeps the trip's client, falling back to the user's client account when none is set.
            this.CurrentViaggio.Cliente = this.CurrentViaggio.Cliente ?? this.CurrentUser.cliente?.Utente;
            if (CurrentViaggio.NumSeggiolini.GetValueOrDefault() > 0)
            {
                this.CurrentViaggio.Note = Catalog.GetValue("WarningRichiestaSeggiolino");
            }
            if (HasCredito)
            {
                CurrentViaggio.Credito = Credito;
            }
            ViaggioPersistence.SaveViaggio(this.CurrentViaggio);
            // Without update the flow continues to the payment page with the partner points. With
            // update the trip is saved through ViaggioVM.SaveViaggioCliente.
            if (!update)
            {
                await Navigator.PushAsync(Build.ViewModel(() => new MetodiDiPagamentoPageViewModel(this.partnerPointsforTripNumber, RiepilogoViaggioMode != RiepilogoViaggioMode.RiepilogoEConferma, isAdmin)));
            }
            else 
            {
                using (UserDialogs.Instance.Loading("", null, null, true))
                {
                    await Task.Delay(500);
                    ViaggioVM viaggiovm = new ViaggioVM();
                    await viaggiovm.Initialize();
                    viaggiovm.ViaggioItem = this.CurrentViaggio;
                    var result = await viaggiovm.SaveViaggioCliente(false);
                    if (!result)
                    {
                        var title = Catalog.GetValue("OfflineTitle");
                        var subtitle = Catalog.GetValue("OfflineSubtitle");
                        await Navigator.PushAsync(Build.ViewModel(() => new OopsPageViewModel(title, subtitle, string.Empty, null, false)));
                    }
                    else
                    {
                        // A successful save makes the current trip the new baseline, so
                        // CheckChanges clears HasUpdates. The reload uses fromUpdate so the
                        // VAT-included amount is shown.
                        this.ViaggioTemp = CurrentViaggio;
                        CheckChanges();
                        LoadViaggioInfo(true);
                        await UserDialogs.Instance.AlertAsync(Catalog.GetValue("ViaggioUpdated"), Catalog.GetValue("ViaggioUpdatedTitle"));
                    }
                }
            }
        }

        private async Task SaveViaggioAdmin(bool invia = false)
        {
            // Copies the admin fields into the trip. The amount comes from Imponibile, converted
            // through CheckAndExchangeImportoEuro. These Convert.ToDecimal calls run before the
            // try block below.
            this.CurrentViaggio.Preventivo = this.Preventivo;
            this.CurrentViaggio.Importo = CurrencyHelper.CheckAndExchangeImportoEuro(Convert.ToDecimal(this.Imponibile), CurrentViaggio.ValutaRichiesta, CurrentViaggio.CambioValutaListino, CurrentViaggio.ValutaListino, CurrentViaggio.CambioValutaDaEuro);
            this.CurrentViaggio.Imponibile = Convert.ToDecimal(this.Imponibile);
            this.CurrentViaggio.Commissione = Convert.ToDecimal(this.PrezzoCollaboratore);
            this.CurrentViaggio.DareAvere = this.DareAvere;
            this.CurrentViaggio.Avere = this.Avere;
            this.CurrentViaggio.Note = " ";
            this.CurrentViaggio.DescrizioneViaggio = Note?.Replace(Environment.NewLine, " <br>");
            this.CurrentViaggio.NumeroPersone = NumeroPersone;
            this.CurrentViaggio.Spieg_extra = String.Format(NoteBagagliText, NumeroBagagliStiva, NumeroBagagliMano);
            this.CurrentViaggio.Passeggero = Passeggero;
            this.CurrentViaggio.Email_cliente = EmailPasseggero;
            this.CurrentViaggio.CellularePasseggero = CellularePasseggero;
            this.CurrentViaggio.Nome_Cognome = Passeggero;
            this.CurrentViaggio.IndicazioneVolo = NumeroTrenoVolo?.Replace(Environment.NewLine, " <br>");
            this.CurrentViaggio.Cliente = this.CurrentViaggio.Cliente ?? this.CurrentUser.cliente?.Utente;
            this.CurrentViaggio.ImportoFissato = ImportoFissato;
            IProgressDialog loader = null;
            try
            {
                using (loader = UserDialogs.Instance.Loading("", null, null, true))
                {
                    await Task.Delay(500);
                    ViaggioVM viaggiovm = new ViaggioVM();
                    await viaggiovm.Initialize();
                    viaggiovm.ViaggioItem = this.CurrentViaggio;
                    // invia selects the save-and-send call; otherwise a plain admin save runs.
                    if (invia)
                    {
                        await viaggiovm.SaveInviaViaggioAdmin();
                    }
                    else
                    {
                        await viaggiovm.SaveViaggioAdmin();
                    }
                    // The stored trip is discarded only after a successful save. The confirmation
                    // page then becomes the new root.
                    ViaggioPersistence.DeleteStoredViaggio();
                }
                await Navigator.SetNewRootAsync(Build.ViewModel(() => new ViaggioConfermatoPageViewModel(0, true, -1, CurrentViaggio.IDViaggio)));
            }
            catch (Exception e)
            {
                // On failure the loader is closed, the trip is kept in storage so the edits are
                // not lost, and an error page offers a call button.
                loader?.Dispose();
                ViaggioPersistence.SaveViaggio(this.CurrentViaggio);
                await Navigator.PushAsync(Build.ViewModel(() => new OopsPageViewModel(Catalog.GetValue("ViaggioSavedErrorFirstLabel"), Catalog.GetValue("ViaggioSavedErrorSecondLabel"), Catalog.GetValue("ButtonContattaciText"), this.MakeCallToMelbetra, false)));
            }
        }

        private async Task GoToCartello()
        {
            try
            {
                // Spaces are encoded as %20. A path that does not start with http is appended to a
                // fixed base address. Any error while opening the browser is ignored.
                string uri = this.CartelloPath.Trim().Replace(" ", "%20");
                if (!uri.StartsWith("http"))
                {
                    var baseUrl = "https://partner.bookingportal.example/public/Doc_Descrizione/";
                    uri = baseUrl + this.CartelloPath;
                }
                await Browser.OpenAsync(uri);
            }
            catch (Exception e)
            {
            }
        }

        internal async Task SelectMetodoDiPagamento()
        {
            // Single-choice search over metodiPagamento, filtered on Description and returning the
            // selection to ConfirmMetodoDiPagamento.
            await Navigator.PushModalAsync(Build.ViewModel(() => new SearchListPageViewModel(typeof(MetodoPagamentoModel), Catalog.GetValue("MetodiDiPagamentoSearchTitle"), this.metodiPagamento.Cast<object>().ToList(), Melbetra.Models.SelectionMode.Single, ConfirmMetodoDiPagamento, new List<string> { "Description" }, "Id", "Description", true)));
        }

        private void ConfirmMetodoDiPagamento(List<object> obj)
        {
            // Only the first selected item is used. The payment mode is written to the trip, the
            // direct-payment check is repeated to update the billing sections, and the trip is
            // stored.
            var selected = obj.FirstOrDefault();
            var metodo = selected as MetodoPagamentoModel;
            this.ModalitaPagamento = metodo.Description;
            CurrentViaggio.ModalitaPagamento = this.ModalitaPagamento;
            var pymtResponse = PaymentAPIService.CheckDirect(CurrentViaggio.ModalitaPagamento);
            isDirectPayment = pymtResponse?.success == true && pymtResponse.payload != null && bool.Parse(pymtResponse.payload.ToString());
            this.ShowPrezzoCollaboratore = !isDirectPayment;
            ShowAvere = !isDirectPayment && CurrentViaggio.TD == 2;
            ShowDare = CurrentViaggio.TD == 2;
            ShowAvereRicevuto = CurrentViaggio.TD == 2;
            ShowDareRicevuto = !isDirectPayment && CurrentViaggio.TD == 2;
            ViaggioPersistence.SaveViaggio(this.CurrentViaggio);
        }

        private async Task DeleteViaggio()
        {
            var result = await UserDialogs.Instance.ConfirmAsync(Catalog.GetValue("DeleteViaggioConfirmText"));
            if (result)
            {
                // Admins cancel by marking the trip annulled and clearing driver and vehicle. The
                // trip is stored with the VAT-included amount, then VAT is removed and the amount
                // converted for the admin save. Other users delete through the API.
                if (AdminMode)
                {
                    ViaggioVM viaggiovm = new ViaggioVM(CurrentViaggio.IDViaggio);
                    await viaggiovm.Initialize();
                    CurrentViaggio.Annullato = true;
                    CurrentViaggio.ID_Autista = null;
                    CurrentViaggio.ID_Mezzo = null;
                    CurrentViaggio.Autista = null;
                    CurrentViaggio.Mezzo = null;
                    ViaggioPersistence.SaveViaggio(this.CurrentViaggio);
                    decimal importoSenzaIva = scorporoIva(CurrentViaggio.Importo.Value, CurrentViaggio.AliquotaIva);
                    CurrentViaggio.Importo = CurrencyHelper.CheckAndExchangeImportoEuro(importoSenzaIva, CurrentViaggio.ValutaRichiesta, CurrentViaggio.CambioValutaListino, CurrentViaggio.ValutaListino, CurrentViaggio.CambioValutaDaEuro);
                    viaggiovm.ViaggioItem = this.CurrentViaggio;
                    await viaggiovm.SaveViaggioAdmin();
                    UserDialogs.Instance.Toast(new ToastConfig(Catalog.GetValue("CambioStatusSaved")));
                    await Navigator.PopAsync(true);
                }
                else
                {
                    var response = string.Empty;
                    using (UserDialogs.Instance.Loading("", null, null, true))
                    {
                        var responseMessage = await ViaggiAPIService.DeleteViaggio(CurrentViaggio.IDViaggio, CurrentUser.cliente.IDCliente, CurrentUser.cliente.ID_Azienda);
                        response = responseMessage;
                    }
                    // An empty reply means the deletion succeeded; any text in the reply is shown
                    // as the error.
                    if (string.IsNullOrWhiteSpace(response))
                    {
                        await Navigator.SetNewRootAsync(Build.ViewModel(() => new ViaggioEliminatoPageViewModel()));
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync(response);
                    }
                }
            }
        }

        private async Task RiprendiViaggio()
        {
            Status = ViaggiStatusHelper.GetStatusViaggio(CurrentViaggio);
            // A trip in progress cannot be taken back and gets an error page. Otherwise the server
            // reply must succeed and contain "ret" equal to "Ok"; a reply without "ret" throws
            // KeyNotFoundException.
            if (Status == ViaggiStatus.InCorso)
            {
                var title = Catalog.GetValue("RipresaErrorText");
                var subtitle = Catalog.GetValue("StatusInCorso");
                await Navigator.PushAsync(Build.ViewModel(() => new OopsPageViewModel(title, subtitle, string.Empty, null, true)));
            }
            else
            {
                using (UserDialogs.Instance.Loading("", null, null, true))
                {
                    await Task.Delay(250);
                    var model = new RiprendiViaggioCondivisoModel
                    {
                        IDViaggio = CurrentViaggio.IDViaggio,
                    };
                    var response = await MelbetraWS.RiprendiViaggioCondiviso(model);
                    if (response.IsSuccessStatusCode)
                    {
                        var result = await response.Content.ReadAsStringAsync();
                        var json = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
                        if (json["ret"].ToString().Equals("Ok"))
                        {
                            await Navigator.PushAsync(Build.ViewModel(() => new ConfermaPageViewModel
															{
																FirstLineText = Catalog.GetValue("RipresaOkFirstLineText"),
																SecondLineText = Catalog.GetValue("RipresaOkSecondLineText"),
																ButtonText = Catalog.GetValue("ButtonGoToHomeText"),
                                                                ReturnToHomeCommand = ReactiveCommand.CreateFromTask(async () =>
                                                                {
                                                                    await Navigator.SetNewRootAsync(Build.ViewModel(() => new HomePageViewModel("")));
                                                                })
                                                            }));
                        }
                        else
                        {
                            var title = Catalog.GetValue("RipresaErrorText");
                            var subtitle = Catalog.GetValue("RipresaErrorSecondlineText");
                            await Navigator.PushAsync(Build.ViewModel(() => new OopsPageViewModel(title, subtitle, string.Empty, null, true)));
                        }
                    }
                    else
                    {
                        var title = Catalog.GetValue("RipresaErrorText");
                        var subtitle = Catalog.GetValue("RipresaErrorSecondlineText");
                        await Navigator.PushAsync(Build.ViewModel(() => new OopsPageViewModel(title, subtitle, string.Empty, null, true)));
                    }
                }
            }
        }

        private async Task Accetta()
        {
            using (UserDialogs.Instance.Loading("", null, null, true))
            {
                await Task.Delay(250);
                // Accepts the partner's changes for this trip under the current company. The reply
                // must carry "ret"; "Ok" leads to the confirmation page and anything else to the
                // error page.
                var model = new AccRifViaggioCondivisoModel { IDViaggio = CurrentViaggio.IDViaggio, IDAzienda = CurrentAzienda.IDAzienda.Value };
                var result = await ViaggiAPIService.AccettaModificheViaggio(CurrentAzienda.IDAzienda.Value, model);
                if (result["ret"].ToString().Equals("Ok"))
                {
                    await Navigator.PushAsync(Build.ViewModel(() => new ConfermaPageViewModel
                    {
                        FirstLineText = Catalog.GetValue("AccettaOkFirstLineText"),
                        SecondLineText = Catalog.GetValue("AccettaOkSecondLineText"),
                        ButtonText = Catalog.GetValue("ButtonGoToHomeText"),
                        ReturnToHomeCommand = ReactiveCommand.CreateFromTask(async () =>
                        {
                            await Navigator.SetNewRootAsync(Build.ViewModel(() => new HomePageViewModel("")));
                        })
                    }));
                }
                else
                {
                    var title = Catalog.GetValue("AccettaErrorText");
                    var subtitle = Catalog.GetValue("AccettaErrorSecondlineText");
                    await Navigator.PushAsync(Build.ViewModel(() => new OopsPageViewModel(title, subtitle, string.Empty, null, true)));
                }
            }
        }

        private async Task Rifiuta()
        {
            using (UserDialogs.Instance.Loading("", null, null, true))
            {
                await Task.Delay(250);
                // Declines the shared trip through a raw HTTP call. Both a failed status and a
                // "ret" other than "Ok" lead to the same error page.
                var model = new AccRifViaggioCondivisoModel { IDViaggio = CurrentViaggio.IDViaggio, IDAzienda = CurrentAzienda.IDAzienda.Value };
                var response = await MelbetraWS.RifiutaViaggioCondiviso(model);
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    var json = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
                    if (json["ret"].ToString().Equals("Ok"))
                    {
                        await Navigator.PushAsync(Build.ViewModel(() => new ConfermaPageViewModel
                        {
                            FirstLineText = Catalog.GetValue("RifiutaOkFirstLineText"),
                            SecondLineText = Catalog.GetValue("RifiutaOkSecondLineText"),
                            ButtonText = Catalog.GetValue("ButtonGoToHomeText"),
                            ReturnToHomeCommand = ReactiveCommand.CreateFromTask(async () =>
                            {
                                await Navigator.SetNewRootAsync(Build.ViewModel(() => new HomePageViewModel("")));
                            })
                        }));
                    }
                    else
                    {
                        var title = Catalog.GetValue("RifiutaErrorText");
                        var subtitle = Catalog.GetValue("RifiutaErrorSecondlineText");
                        await Navigator.PushAsync(Build.ViewModel(() => new OopsPageViewModel(title, subtitle, string.Empty, null, true)));
                    }
                }
                else
                {
                    var title = Catalog.GetValue("RifiutaErrorText");
                    var subtitle = Catalog.GetValue("RifiutaErrorSecondlineText");
                    await Navigator.PushAsync(Build.ViewModel(() => new OopsPageViewModel(title, subtitle, string.Empty, null, true)));
                }
            }
        }

        private async Task OpenExternalMap()
        {
            // For TD 57 the destination is geocoded, otherwise the departure. The first result
            // opens the device map in driving mode, and errors from the map launcher are ignored.
            var mapMode = new MapLaunchOptions { NavigationMode = NavigationMode.Driving };
            var input = this.CurrentViaggio.TD == 57 ? CurrentViaggio.Destinazione : CurrentViaggio.Partenza;
            var replyString = await ViaggiAPIService.ReverseGeocoding(Globals.GoogleAPI_from, input);
            if (replyString != null)
            {
                var reply = JsonConvert.DeserializeObject<GeocodeResponse>(replyString);
                var geoPoint = reply.Results.FirstOrDefault().Geometry.Location;
                try
                {
                    await Map.OpenAsync(geoPoint.Latitude, geoPoint.Longitude, mapMode);
                }
                catch (Exception e)
                {
                }
            }
        }

        private async Task ShareViaggio()
        {
            // The date is placed after both the departure and the destination, and the driver and
            // vehicle text comes from AutistaMezzo.
            string shareBody = String.Format("Passenger: {0} {1}\r\nFrom: {2} {3}\r\n To: {4}  {5}\r\nDriver Detail: {6}", CurrentViaggio.Passeggero, CurrentViaggio.CellularePasseggero,
                                                                                                                    CurrentViaggio.Partenza, CurrentViaggio.Data,
                                                                                                                    CurrentViaggio.Destinazione, CurrentViaggio.Data,
                                                                                                                    CurrentViaggio.AutistaMezzo);
            await Share.RequestAsync(new ShareTextRequest
            {
                Title = Catalog.GetValue("ShareViaggio"),
                Text = shareBody
            });
        }

        public void UpdateViaggioWithDirections(string jsonroute)
        {
            // Receives a route as escaped JSON and unescapes it before storing it. Distance in
            // metres is turned into kilometres with two decimals, so 12340 gives 12.34. Duration
            // text follows the same rule as in LoadViaggioInfo, and non-driver views are repriced.
            // Any error is written to the console.
            jsonroute = Regex.Unescape(jsonroute);
            CurrentViaggio.Route = jsonroute;
            try
            {
                var route = JsonConvert.DeserializeObject<Models.JsRoute>(CurrentViaggio.Route);
                CurrentViaggio.Tot_km = Math.Round(MapRouteHelper.GetTotalDistanceFromResponse(route) / 1000, 2);
                CurrentViaggio.Durata = MapRouteHelper.GetTotalDurationFromResponse(route);
                Distanza = string.Format("{0} Km", CurrentViaggio.Tot_km);
                if (CurrentViaggio.Durata.Hours > 0)
                {
                    Tempo = String.Format("{0} Ore {1} Min", CurrentViaggio.Durata.Hours, CurrentViaggio.Durata.Minutes);
                }
                else
                {
                    Tempo = String.Format("{0} Min", CurrentViaggio.Durata.TotalMinutes);
                }
                if (!AutistaMode)
                {
                    UpdateImporto();
                }
            }
            catch (Exception e) 
            {
                Console.WriteLine(e);
            }
        }
    }
}
