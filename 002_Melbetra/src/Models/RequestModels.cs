using System;
using System.Collections.Generic;
using System.Linq;

namespace Melbetra.Models
{
    /// <summary>
    /// Body of the passengers calls. passeggerimodel is a passenger serialised to JSON, or empty
    /// for the list.
    /// </summary>
    public class PasseggeriRequest
    {
        public string token { get; set; }
        public string aziendaid { get; set; }
        public string clienteid { get; set; }
        public string passeggerimodel { get; set; }
    }

    /// <summary>
    /// Body of payment/insertpayment: the card to store for the customer.
    /// </summary>
    public class PaymentRequest
    {
        public string token { get; set; }
        public string aziendaid { get; set; }
        public string clienteid { get; set; }
        public string email { get; set; }
        public CCData ccdata { get; set; }
    }

    /// <summary>
    /// Card data as typed: holder, number, expiry and security code.
    /// </summary>
    public class CCData
    {
        public string intestatario { get; set; }
        public string numero { get; set; }
        public string scadenza { get; set; }
        public string ccv { get; set; }
    }

    /// <summary>
    /// Reads (ids only) or adds to (importo, note) a customer's credit.
    /// </summary>
    public class CreditRequest
    {
        public string idazienda { get; set; }
        public string idcliente { get; set; }
        public decimal importo { get; set; }
        public string note { get; set; }
    }

    /// <summary>
    /// Burns the voucher with this code for the customer.
    /// </summary>
    public class VoucherRequest
    {
        public string codice { get; set; }
        public string idazienda { get; set; }
        public string idcliente { get; set; }
    }

    /// <summary>
    /// Body of viaggi/calculateviaggio: the trip to price and, in preventivo, one entry per
    /// vehicle category with its quantity and child seats. The answer is a list of
    /// PreventivoModel with totale filled in.
    /// </summary>
    public class CalculateCostRequest
    {
        /// <summary>
        /// The vehicle categories priced by default, as image names (see MezziHelper).
        /// </summary>
        private static readonly string[] categorieMezzi = { "e.png", "s.png", "t.png", "v.png", "b.png" };

        public ViaggiModel viaggio { get; set; }
        public int clienteid { get; set; }
        public int aziendaid { get; set; }
        /// <summary>
        /// The user's lrm token (Registration.lrm.access_token).
        /// </summary>
        public string token { get; set; }
        public ValuteListini currency { get; set; }
        public string nazionePickup { get; set; }
        public string nazioneDropOff { get; set; }
        public List<PreventivoModel> preventivo { get; set; }

        /// <summary>
        /// Fills preventivo from viaggio: one entry per category, plus the trip's own category
        /// when it is not among them. The trip's category carries the trip's quantity and child
        /// seats; every other category asks for one vehicle and no child seat.
        /// </summary>
        public void InitPreventivo()
        {
            string categoria = viaggio?.Categoria;
            var ids = categorieMezzi.ToList();
            if (!string.IsNullOrWhiteSpace(categoria) && !ids.Contains(categoria))
            {
                ids.Add(categoria);
            }

            preventivo = ids.Select(id =>
            {
                bool isTripCategory = id == categoria;
                return new PreventivoModel
                {
                    tipomezzo = new TipoMezzoModel { id = id },
                    quantity = isTripCategory && viaggio.Quantity > 0 ? viaggio.Quantity : 1,
                    childseat = isTripCategory ? viaggio.NumSeggiolini.GetValueOrDefault() : 0
                };
            }).ToList();
        }
    }

    /// <summary>
    /// The price of one vehicle category for a trip, as the server returns it from
    /// calculateviaggio (totale is the price of all the vehicles asked for, without VAT) and from
    /// listamezzi (capacities only). Also the request entry of CalculateCostRequest.preventivo.
    /// </summary>
    public class PreventivoModel
    {
        public TipoMezzoModel tipomezzo { get; set; }
        public decimal totale { get; set; }
        public int quantity { get; set; }
        /// <summary>
        /// Seats, hold baggage and hand luggage as text; blank or "0" hides the count.
        /// </summary>
        public string seats { get; set; }
        public string baggage { get; set; }
        public string luggage { get; set; }
        public int childseat { get; set; }
        /// <summary>
        /// VAT rate as a percentage, for example 10.
        /// </summary>
        public decimal? AliquotaIva { get; set; }
        public string DescrizioneIva { get; set; }
        public int IdAliquotaNazione { get; set; }
        public string Natura { get; set; }
        /// <summary>
        /// Currency asked for and currency of the price list, with their exchange rates.
        /// </summary>
        public ValuteListini? CurrencyStart { get; set; }
        public ValuteListini? CurrencyEnd { get; set; }
        public decimal ExchangeRate { get; set; }
        public decimal ExchangeRateFromEuro { get; set; }
        public int IdValutaRichiesta { get; set; }
    }

    /// <summary>
    /// A vehicle category: id is its image name (for example "e.png"), title a catalog key.
    /// </summary>
    public class TipoMezzoModel
    {
        public string id { get; set; }
        public string title { get; set; }
        public string summary { get; set; }
    }

    /// <summary>
    /// Body of CheckEstero: whether the two points lie abroad for the company and customer.
    /// </summary>
    public class CalculateCostModel
    {
        public Point PointPartenza { get; set; }
        public Point PointArrivo { get; set; }
        public int idAzienda { get; set; }
        public int CliID { get; set; }
    }

    /// <summary>
    /// Body of viaggi/admin/getviaggihome(admin): the company's trips between two dates.
    /// </summary>
    public class ViaggiAdminRequest
    {
        public string IdAzienda { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public ViaggiAdminStatus Status { get; set; }
    }

    /// <summary>
    /// Coordinates as text with a dot as decimal separator. token is left out by
    /// GetMinutesCliente.
    /// </summary>
    public class MinutesForAreaRequest
    {
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string idazienda { get; set; }
        public string idcliente { get; set; }
        public string token { get; set; }
    }

    /// <summary>
    /// Switches driver transactions on or off for one Nexi trip-payment record.
    /// </summary>
    public class AllowNexiRequest
    {
        public string idnexiviaggio { get; set; }
        public bool allowdrivertransaction { get; set; }
    }

    /// <summary>
    /// A customer added by an admin while booking; IDCliente 0 for a new one.
    /// </summary>
    public class InsertClienteLiteModel
    {
        public int IDCliente { get; set; }
        public string RagioneSociale { get; set; }
        public string Cellulare { get; set; }
        public string Email { get; set; }
    }
}
