using System;
using System.Collections.Generic;
using System.Windows.Input;
using Melbetra.Interfaces;
using Newtonsoft.Json;
using ReactiveUI;

namespace Melbetra.Models
{
    /// <summary>
    /// A row of the trip lists (customer and driver history, home page). Date and Hour are
    /// already formatted; Status drives the colour of the row.
    /// </summary>
    public class StoricoViaggioModel
    {
        public int Id { get; set; }
        public string IdAzienda { get; set; }
        public string Date { get; set; }
        public string Hour { get; set; }
        public DateTime DataOra { get; set; }
        public string StartAddress { get; set; }
        public string ArrivalAddress { get; set; }
        public string FullName { get; set; }
        public string PassengersNumber { get; set; }
        public string Mezzo { get; set; }
        public string Azienda { get; set; }
        public string Avere { get; set; }
        public ViaggiStatus Status { get; set; }
        public string StatusString { get; set; }
        public Dictionary<string, string> IconColor { get; set; }
        public bool ShowFatturaButton { get; set; }
        public ICommand DownloadInvoiceCommand { get; set; }
    }

    /// <summary>
    /// A row of the admin trip lists, grouped by DateGroupKey and ordered by ComparerDate (see
    /// ViaggiGroupComparer, which reads every grouped item as an AdminViaggioModel).
    /// </summary>
    public class AdminViaggioModel : StoricoViaggioModel
    {
        public string DateGroupKey { get; set; }
        public DateTime ComparerDate { get; set; }
        /// <summary>
        /// Category label, one letter per line.
        /// </summary>
        public string CatMezzo { get; set; }
        /// <summary>
        /// "Transfer" or "Disposizione", translated.
        /// </summary>
        public string Tipo { get; set; }
        public string Cliente { get; set; }
        public string ClienteSlave { get; set; }
        public bool ClienteHasMaster { get; set; }
        public string MetodoPagamento { get; set; }
        public bool Trasferito { get; set; }
        public bool TrasferitoPending { get; set; }
        public bool Ricevuto { get; set; }
        /// <summary>
        /// The partner company the trip was shared with or received from.
        /// </summary>
        public string AcquirenteCedente { get; set; }
        public bool ShowAcquirenteCedenteIcon { get; set; }
        public bool ShowWarningIcon { get; set; }
    }

    /// <summary>
    /// A row of the marketplace list. It is an AdminViaggioModel because the list groups it with
    /// ViaggiGroupComparer. Either two amounts (First/Last) or a single one is shown.
    /// </summary>
    public class MarketplaceCellModel : AdminViaggioModel
    {
        public string Dare { get; set; }
        public string Commissione { get; set; }
        public bool ShowOneLabelImportiCondivisi { get; set; }
        public string FirstLabelImportiCondivisiText { get; set; }
        public string FirstLabelImportiCondivisiHint { get; set; }
        public string LastLabelImportiCondivisiText { get; set; }
        public string LastLabelImportiCondivisiHint { get; set; }
        public string SingleLabelImportiCondivisiText { get; set; }
        public string SingleLabelImportiCondivisiHint { get; set; }
    }

    /// <summary>
    /// A shared trip as v2/viaggi/condivisi-list returns it (a bare array). iD_Azienda is the
    /// camel-cased ID_Azienda of the server, as text.
    /// </summary>
    public class ViaggiCondivisiCellModel
    {
        public int IDViaggio { get; set; }
        public string iD_Azienda { get; set; }
        public DateTime Data { get; set; }
        public string FormatData { get { return Data.ToString("dd-MM-yyyy"); } }
        public string FormatOra { get { return Data.ToString("HH:mm"); } }
        public string Partenza { get; set; }
        public string Destinazione { get; set; }
        public string Passeggero { get; set; }
        public string NumeroPersone { get; set; }
        public string Categoria { get; set; }
        public string Azienda { get; set; }
        public decimal Importo { get; set; }
        public decimal Commissione { get; set; }
        public string Avere { get; set; }
        public string DareAvere { get; set; }
        public string ModalitaPagamento { get; set; }
        public string Spieg_extra { get; set; }
        public string Stato { get; set; }
        public ViaggiStatus Status { get; set; }
        /// <summary>
        /// Trip type, as ViaggiModel.TD (2 is Disposizione).
        /// </summary>
        public int? TD { get; set; }
    }

    /// <summary>
    /// A vehicle category offered while booking. The page shows it before the price, quantity,
    /// selection and child seats are set, so those notify.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class SelezioneMezzoModel : ReactiveObject
    {
        private string price;
        private decimal basePrice;
        private bool showPrice;
        private int quantity;
        private bool canModifyQuantity;
        private int childSeats;
        private bool hasChildSeats;
        private string addRemove;
        private bool isSelected;
        private ICommand increaseQuantityCommand;
        private ICommand decreaseQuantityCommand;
        private ICommand addChildSeatCommand;

        public string Title { get; set; }
        public string Description { get; set; }
        public string Summary { get; set; }
        /// <summary>
        /// Image name of the category, always ending in ".png"; it also identifies the category.
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// Price text with the currency symbol.
        /// </summary>
        public string Price
        {
            get => price;
            set => this.RaiseAndSetIfChanged(ref price, value);
        }

        /// <summary>
        /// Server total for Quantity vehicles, without VAT.
        /// </summary>
        public decimal BasePrice
        {
            get => basePrice;
            set => this.RaiseAndSetIfChanged(ref basePrice, value);
        }

        public bool ShowPrice
        {
            get => showPrice;
            set => this.RaiseAndSetIfChanged(ref showPrice, value);
        }

        public int Quantity
        {
            get => quantity;
            set => this.RaiseAndSetIfChanged(ref quantity, value);
        }

        public bool CanModifyQuantity
        {
            get => canModifyQuantity;
            set => this.RaiseAndSetIfChanged(ref canModifyQuantity, value);
        }

        public ICommand IncreaseQuantityCommand
        {
            get => increaseQuantityCommand;
            set => this.RaiseAndSetIfChanged(ref increaseQuantityCommand, value);
        }

        public ICommand DecreaseQuantityCommand
        {
            get => decreaseQuantityCommand;
            set => this.RaiseAndSetIfChanged(ref decreaseQuantityCommand, value);
        }

        public string Seats { get; set; }
        public bool HasSeats { get; set; }
        public string Baggages { get; set; }
        public bool HasBaggages { get; set; }
        public string Luggages { get; set; }
        public bool HasLuggages { get; set; }

        public int ChildSeats
        {
            get => childSeats;
            set => this.RaiseAndSetIfChanged(ref childSeats, value);
        }

        public bool HasChildSeats
        {
            get => hasChildSeats;
            set => this.RaiseAndSetIfChanged(ref hasChildSeats, value);
        }

        public ICommand AddChildSeatCommand
        {
            get => addChildSeatCommand;
            set => this.RaiseAndSetIfChanged(ref addChildSeatCommand, value);
        }

        /// <summary>
        /// Icon of the child-seat toggle: "add.svg" or "delete.svg".
        /// </summary>
        public string AddRemove
        {
            get => addRemove;
            set => this.RaiseAndSetIfChanged(ref addRemove, value);
        }

        public bool IsSelected
        {
            get => isSelected;
            set => this.RaiseAndSetIfChanged(ref isSelected, value);
        }

        public Dictionary<string, string> IconColor { get; set; }

        public decimal? AliquotaIva { get; set; }
        public string DescrizioneIva { get; set; }
        public int IdAliquotaNazione { get; set; }
        public string Natura { get; set; }
        public ValuteListini? CurrencyStart { get; set; }
        public ValuteListini? CurrencyEnd { get; set; }
        public decimal ExchangeRate { get; set; }
        public decimal ExchangeRateFromEuro { get; set; }
        public int IdValutaRichiesta { get; set; }
    }

    /// <summary>
    /// A row of the generic search list: Key and Description are read from the listed item by
    /// property name.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class SearchListCellModel : ReactiveObject
    {
        private bool isSelected;

        public string Key { get; set; }
        public string Description { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            set => this.RaiseAndSetIfChanged(ref isSelected, value);
        }
    }

    public class PasseggeriCellModel
    {
        public int IDPasseggero { get; set; }
        public string Passeggero { get; set; }
        public ICommand DeletePasseggero { get; set; }
    }

    /// <summary>
    /// A vehicle in the admin media page. The photo, its caption and the progress bar change
    /// while the photo uploads.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class MezziMediaModel : ReactiveObject
    {
        private string fotoMezzo;
        private string bottomButtonText;
        private bool showProgressBar;
        private ICommand takePhotoCommand;

        public int IdMezzo { get; set; }
        /// <summary>
        /// Names the photo blob: foto_mezzo_{Guid}.jpg.
        /// </summary>
        public Guid? Guid { get; set; }
        public string Descrizione { get; set; }

        public string FotoMezzo
        {
            get => fotoMezzo;
            set => this.RaiseAndSetIfChanged(ref fotoMezzo, value);
        }

        public string BottomButtonText
        {
            get => bottomButtonText;
            set => this.RaiseAndSetIfChanged(ref bottomButtonText, value);
        }

        public bool ShowProgressBar
        {
            get => showProgressBar;
            set => this.RaiseAndSetIfChanged(ref showProgressBar, value);
        }

        [JsonIgnore]
        public ICommand TakePhotoCommad
        {
            get => takePhotoCommand;
            set => this.RaiseAndSetIfChanged(ref takePhotoCommand, value);
        }
    }

    /// <summary>
    /// A refuelling row; every value is already formatted text.
    /// </summary>
    public class StoricoRifornimentiModel
    {
        public int Id { get; set; }
        public string Data { get; set; }
        public string Ora { get; set; }
        public string Importo { get; set; }
        public string Litri { get; set; }
    }

    /// <summary>
    /// A customer of the company as payment/v2/clienti/clientibyazienda returns it. A customer
    /// with IdClienteMaster belongs to that master customer.
    /// </summary>
    public class ClientiSearchModel
    {
        private string descrizione;

        public int IdCliente { get; set; }
        public int? IdClienteMaster { get; set; }
        public string RagioneSociale { get; set; }
        public string RagioneSocialeMaster { get; set; }
        public string Cellulare { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// Text shown and searched in the customer search list; RagioneSociale when the server
        /// sends none.
        /// </summary>
        public string Descrizione
        {
            get => descrizione ?? RagioneSociale ?? string.Empty;
            set => descrizione = value;
        }
    }

    /// <summary>
    /// A vehicle of the driver's company, for the refuelling picker.
    /// </summary>
    public class SelezioneMezzoAutistaModel
    {
        public int Id { get; set; }
        public string Descrizione { get; set; }
    }

    /// <summary>
    /// What the trip summary lets the user change. The trip can be edited while it is being
    /// booked; once booked, by the customer or an admin only before it starts and while it can
    /// still be changed (for the customer, up to the booking-validity minutes before it), and not
    /// by the company that received it. The passenger can be changed only in edit mode, by a
    /// company user or an admin.
    /// </summary>
    public class EditableItemsModel
    {
        public EditableItemsModel(RiepilogoViaggioMode mode, bool availableToEdit, bool dateValid, bool isCompanyUser, bool ricevuto)
        {
            bool isAdmin = mode == RiepilogoViaggioMode.RiepilogoAdmin || mode == RiepilogoViaggioMode.RiepilogoEConfermaAdmin;

            switch (mode)
            {
                case RiepilogoViaggioMode.RiepilogoEConferma:
                case RiepilogoViaggioMode.RiepilogoEConfermaAdmin:
                    EditMode = true;
                    break;
                case RiepilogoViaggioMode.RiepilogoCliente:
                    EditMode = availableToEdit && dateValid;
                    break;
                case RiepilogoViaggioMode.RiepilogoAdmin:
                    EditMode = availableToEdit && dateValid && !ricevuto;
                    break;
                default:
                    EditMode = false;
                    break;
            }

            Passeggero = EditMode && (isCompanyUser || isAdmin);
        }

        public bool EditMode { get; }
        public bool Passeggero { get; }
    }

    /// <summary>
    /// The filter chosen on the trip filter page. Null or blank fields are not applied; the dates
    /// are short-date text in the app language.
    /// </summary>
    public class FiltriViaggiModel
    {
        public string DateFrom { get; set; }
        public string DateTo { get; set; }
        public ClientiSearchModel Cliente { get; set; }
        public AutistiModel Autista { get; set; }
        public AziendaModel Azienda { get; set; }
        public MezziModel Mezzo { get; set; }
        public string Partenza { get; set; }
        public string Destinazione { get; set; }
        public string Passeggero { get; set; }
    }
}
