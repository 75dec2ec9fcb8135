using System.Windows.Input;
using Newtonsoft.Json;
using ReactiveUI;

namespace Melbetra.Models
{
    /// <summary>
    /// A payment method of the drop-down lists, also kept as the user's chosen method. The list
    /// shows TranslatedDescription, which falls back to Description until it is set.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class MetodoPagamentoModel : ReactiveObject
    {
        private bool isSelected;
        private string translatedDescription;

        public string Id { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// True for the user's own methods, false for the company's.
        /// </summary>
        public bool IsPersonal { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            set => this.RaiseAndSetIfChanged(ref isSelected, value);
        }

        public string TranslatedDescription
        {
            get => translatedDescription ?? Description;
            set => this.RaiseAndSetIfChanged(ref translatedDescription, value);
        }
    }

    /// <summary>
    /// The Nexi payment record of one trip. AllowDriverTransaction null means not decided yet.
    /// </summary>
    public class NexiPagamentiViaggio
    {
        public int ID { get; set; }
        public bool? AllowDriverTransaction { get; set; }
    }

    /// <summary>
    /// A card the customer registered with Nexi, as payment/nexi/list returns it.
    /// </summary>
    public class NexiPagamentiModel
    {
        public int ID { get; set; }
        public string NumeriCartaDiCredito { get; set; }
        public string Scadenza { get; set; }
        /// <summary>
        /// Card network, also the name of its image ("visa" shows visa.svg).
        /// </summary>
        public string Circuito { get; set; }
    }

    /// <summary>
    /// A Nexi card as the payment-methods page lists it, with its selection and delete command.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class NexiPagamentiAppModel : ReactiveObject
    {
        private bool isSelected;
        private ICommand deleteCard;

        public int ID { get; set; }
        public string NumeriCartaDiCredito { get; set; }
        public string Scadenza { get; set; }
        public string Circuito { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            set => this.RaiseAndSetIfChanged(ref isSelected, value);
        }

        [JsonIgnore]
        public ICommand DeleteCard
        {
            get => deleteCard;
            set => this.RaiseAndSetIfChanged(ref deleteCard, value);
        }
    }

    /// <summary>
    /// The customer's credit, in the payload of a CreditResponse.
    /// </summary>
    public class CreditModel
    {
        public decimal Importo { get; set; }
    }

    /// <summary>
    /// A burnt voucher, in the payload of a VoucherResponse; Importo is added to the credit.
    /// </summary>
    public class VoucherModel
    {
        public decimal Importo { get; set; }
    }

    /// <summary>
    /// Billing data of the customer in the e-invoice (FatturaPA) naming: IdCodice is the VAT
    /// number, CodiceDestinatario the recipient code.
    /// </summary>
    public class PA_CessionarioCommittente
    {
        public string Denominazione { get; set; }
        public string CodiceFiscale { get; set; }
        public string IdCodice { get; set; }
        public string Indirizzo { get; set; }
        public string CAP { get; set; }
        public string Comune { get; set; }
        public string Provincia { get; set; }
        public string Nazione { get; set; }
        public string PEC { get; set; }
        public string CodiceDestinatario { get; set; }
    }
}
