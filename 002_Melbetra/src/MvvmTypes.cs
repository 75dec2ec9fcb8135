/*
 * Plain data classes for notification registration, drop-down lookups, paging, trips, passengers,
 * clients, drivers and attendance records, most of them simple property bags that other code fills
 * and reads. ViaggiModel stores a trip as one DateTime plus flags and nullable amounts, and
 * derives display text, a status label, the next status and a hex colour from those fields in a
 * fixed priority order. Several date and time setters rebuild the stored DateTime from one part,
 * so binding a date picker and a time picker to the same record edits one value.
 * RilevamentiPresenzeModel does the same for attendance start and end times, sends a
 * MessagingCenter message when tapped, and can also serve as a comparer for sorting by start time.
 */
using System;

using ReactiveUI;
using System.Linq.Expressions;

using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using System.Collections.Generic;
using System.Globalization;
using System.Reactive;
using RalneTra.Models;
using Melbetra.Interfaces;
using Xamarin.Forms;

namespace Melbetra
{
    #region Notifiche


    public class SendNotificationHandleModel
    {
        public string PlatformHandle { get; set; }
        public NotificationPlatform Platform { get; set; }
        public string InstallationID { get; set; }

        /// <summary>
        /// Copies the three arguments into the properties as given, with no checks, so null handles
        /// or IDs are stored as null.
        /// </summary>
        public SendNotificationHandleModel(string handle, NotificationPlatform platform, string installationID)
        {
            PlatformHandle = handle;
            Platform = platform;
            InstallationID = installationID;

        }
         
    }

    #endregion
    #region Drop Down

    /// <summary>
    /// Carries a text pattern and an item count for a drop-down lookup; both are read by code that
    /// consumes this type.
    /// </summary>
    public class GetDDItemsModel
    {
        public string Pattern { get; set; }
        public int nItems { get; set; }
    }

    #endregion

    #region Paging

    /// <summary>
    /// Page index and size are stored as given; nothing here checks for negative or zero values.
    /// </summary>
    public class PagingSelectionModel
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    #endregion

    #region Viaggi

    public class RiepilogoViaggiModel
    {
        public DateTime DateField { get; set; }
        public int nViaggi { get; set; }
        public string DateFormat
        {
            get
            {
                // Formats with an abbreviated day name, day, abbreviated month and four-digit year
                // in the current culture, then capitalises the first letter of each word with that
                // culture's TextInfo.
                return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(DateField.ToString("ddd d MMM yyyy"));
            }
        }
    }
    public class DateTimeModel
    {
        public DateTime dt { get; set; }

    }
    /// <summary>
    /// One trip record: stored fields mirror the trip data, while the get-only properties turn them
    /// into display text, state labels and colours for the UI.
    /// </summary>
    public class ViaggiModel
    {
        #region Dati

        public int IDViaggio { get; set; }
        public int ID_Azienda { get; set; }

        public GoogleApi.Entities.Common.Coordinate Origin { get; set; }
        public GoogleApi.Entities.Common.Coordinate Destination { get; set; }
        public int Quantity { get; set; }
        public DateTime Data { get; set; }
        /// <summary>
        /// Read-only text forms of Data: day-month-year with dashes, and 24-hour hours and minutes.
        /// </summary>
        public string FormatData { get { return Data.ToString("dd-MM-yyyy"); } }
        public string FormatOra { get { return Data.ToString("HH:mm"); } }

        public DateTime Dt
        {
            get { return Data; }
            // Keeps the current time of day and takes only the date from the value; milliseconds
            // of both are dropped, since the constructor is given whole seconds only.
            set { Data = new DateTime(value.Year, value.Month, value.Day, Data.Hour, Data.Minute, Data.Second); }
        }
        public TimeSpan Ora
        {
            get { return Data.TimeOfDay; }
            // Keeps the current date and takes hours, minutes and seconds from the value; its Days
            // part is ignored, so a TimeSpan of 1 day 2 hours sets the time to 02:00 on the same
            // date.
            set { Data = new DateTime(Data.Year, Data.Month, Data.Day, value.Hours, value.Minutes, value.Seconds); }
        }
        /// <summary>
        /// Full day name and day number, title-cased in the current culture.
        /// </summary>
        public string Giorno { get { return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Data.ToString("dddd d")); } }
        /// <summary>
        /// The getter wraps dtfine, so it never returns null: setting null stores
        /// default(DateTime), the minimum date, and that is what reads back.
        /// </summary>
        public DateTime? DataFine
        {
            get { return dtfine; }
            set
            {
                if (!value.HasValue)
                { dtfine = default(DateTime); }
                else
                { dtfine = value.Value; }
            }
        }
        public DateTime dtfine { get; set; }

        public TimeSpan OraFine
        {
            get { return dtfine.TimeOfDay; }
            // Takes the date from dtfine; when no end date was ever set, that is the minimum date,
            // so the end time sits on the first day of year 1.
            set { dtfine = new DateTime(dtfine.Year, dtfine.Month, dtfine.Day, value.Hours, value.Minutes, value.Seconds); }
        }
        public decimal PuntoPartenzaLat { get; set; }
        public decimal PuntoPartenzaLong { get; set; }

        public decimal PuntoDestinazioneLat { get; set; }
        public decimal PuntoDestinazioneLong { get; set; }



        public string Partenza { get; set; }
        public string Destinazione { get; set; }
        public string NumeroPersone { get; set; }
        public string Nome_Cognome { get; set; }
        public string Mezzo { get; set; }

        public int? KmMezzoInizio { get; set; }
        public int? KmMezzoFine { get; set; }

        public int? ID_Mezzo { get; set; }
        public int? ID_Tipo_Servizio { get; set; }


        public string Categoria { get; set; }
        public string TipoServizio { get; set; }
        public bool? IsDisposizione { get; set; }
        public string Descrizione { get; set; }
        public string DescrizionePulita
        {
            get
            {
                // Null or empty text gives an empty string; anything else goes through
                // Utils.StripHTML, which removes the markup before display.
                if (!String.IsNullOrEmpty(Descrizione))
                {
                    return Utils.StripHTML(Descrizione);
                }
                else return string.Empty;
            }
            set { Descrizione = DescrizionePulita; }
        }
        public string DescrizioneViaggio { get; set; }
        public string DescrizioneViaggioPulita {
            get
            {
                // Same rule as DescrizionePulita, applied to DescrizioneViaggio; this property has
                // no setter.
                if (!String.IsNullOrEmpty(DescrizioneViaggio))
                {
                    return Utils.StripHTML(DescrizioneViaggio);
                }
                else return string.Empty;
            }
        }
        public string Cliente { get; set; }
        public string Note { get; set; }
        public string NotePulite
        {
            get
            {
                // Null or empty Note reads back as an empty string; otherwise the text is passed
                // through Utils.StripHTML.
                if (!String.IsNullOrEmpty(Note))
                {
                    return Utils.StripHTML(Note);
                }
                else return string.Empty;
            }
            set { Note = NotePulite == null ? " " : NotePulite; }
        }
        public string NoteGenerali { get; set; }
        public string NoteGeneraliPulite
        {
            get
            {
                // Null or empty NoteGenerali reads back as an empty string; otherwise the text is
                // passed through Utils.StripHTML.
                if (!String.IsNullOrEmpty(NoteGenerali))
                {
                    return Utils.StripHTML(NoteGenerali);
                }
                else return string.Empty;
            }
            set { NoteGenerali = NoteGeneraliPulite; }
        }
        public string PathAllegatoDescrizione { get; set; }
        public string PathDocumentoNote { get; set; }
        public int? IDAliquota { get; set; }
        public int? ID_Fattura { get; set; }
        public string Autista { get; set; }
        public string AutistaMezzo
        {
            get
            {
                // String concatenation treats null as empty, so a missing driver or vehicle still
                // yields the other one with a single space in between.
                return Autista + " " + Mezzo;
            }
        }
        public string AutistaOccasionale { get; set; }
        public decimal? Importo { get; set; }
        public decimal? Imponibile { get; set; }
        public decimal? AliquotaIva { get; set; }
        public string ModalitaPagamento { get; set; }
        public decimal? Sconto { get; set; }
        public decimal? ScontoSuggerito { get; set; }

        public decimal? Commissione { get; set; }
        public decimal? CommissioneSuggerita { get; set; }
        public string DareAvere { get; set; }
        public string Avere { get; set; }
        public bool Prenotato { get; set; }
        public bool InCorso { get; set; }
        public bool Concluso { get; set; }
        public bool Annullato { get; set; }
        public bool Fatturato { get; set; }
        public bool ProntoFattura { get; set; }
        public bool? RicevutaFiscale { get; set; }
        public bool CartaCredito { get; set; }
        public bool Contanti { get; set; }
        public string Passeggero { get; set; }
        public int? NumSeggiolini { get; set; }
        public string cdc { get; set; }
        public bool notifica { get; set; }
        public int ID_Cliente { get; set; }
        public int? ID_Referente { get; set; }
        public int? ID_Autista { get; set; }
        public decimal? Tot_km { get; set; }
        public decimal? Tot_H { get; set; }
        /// <summary>
        /// Tot_H holds hours as a decimal; the getter turns them into minutes, so 1.5 becomes 90
        /// minutes, and a null value reads as a zero TimeSpan.
        /// </summary>
        public TimeSpan Durata
        {
            get
            {
                if (!Tot_H.HasValue) { return System.TimeSpan.Parse("0"); }
                return System.TimeSpan.FromMinutes((double)Tot_H.Value * 60);

            }
            set { 

                // The conversion back to hours is done by Utils.ConvertTimeSpanToDecimal.
                Tot_H =  Utils.ConvertTimeSpanToDecimal(value);

            }
        }
        public decimal? TempoAttesa { get; set; }
        /// <summary>
        /// Same hours-to-TimeSpan mapping as Durata, over TempoAttesa: 0.25 hours reads as 15
        /// minutes, and null reads as zero.
        /// </summary>
        public TimeSpan Attesa
        {
            get
            {
                if (!TempoAttesa.HasValue) { return System.TimeSpan.Parse("0"); }
                return System.TimeSpan.FromMinutes((double)TempoAttesa.Value * 60);

            }
            set { TempoAttesa = Utils.ConvertTimeSpanToDecimal(value); }
        }
        public bool Trasferito { get; set; }
        public bool Ricevuto { get; set; }
        public bool Condiviso { get; set; }
        public int? ID_Viaggio_Collaboratore { get; set; }
        public int? ID_Collaboratore { get; set; }
        public bool ViaggioConfermatoAutista { get; set; }
        public string NumeroProgressivo { get; set; }
        public int? NumeroProgressivo_Int { get; set; }
        public bool? InFattura { get; set; }
        public string Commessa { get; set; }
        public int? StatoCondiviso { get; set; }
        public bool isStatoCondiviso2
        {
            get
            {
                // True only when StatoCondiviso has a value and that value is 2; null or any other
                // number gives false.
                if (StatoCondiviso == null || Convert.ToInt32(StatoCondiviso) != 2)
                { return false; }
                else return true;
            }
        }
        public string Email_cliente { get; set; }

        public string Spieg_extra { get; set; }

        public string Campo1 { get; set; }
        public string Campo2 { get; set; }
        public int? Campo3 { get; set; }
        public string Campo4 { get; set; }
        public string Route { get; set; }



        public int? Tot_Minuti { get; set; }
        public string Email_Prenota { get; set; }
        public string Telefono_Prenota { get; set; }
        public string CellularePasseggero { get; set; }
        public string IndicazioneVolo { get; set; }
        public string Preventivo { get; set; }

        #endregion

        #region Tipologia di Servizio

        public int? TD { get; set; }
        /// <summary>
        /// The Is-properties below each compare TD with one fixed number; a null TD matches none of
        /// them.
        /// </summary>
        public bool IsTransfer
        {
            get
            {
                return TD == 57;
            }
        }
        public bool IsDispo
        {
            get
            {
                return TD == 2;
            }
        }
        public bool IsTour
        {
            get
            {
                return TD == 3;
            }
        }
        public bool IsCarRental
        {
            get
            {
                return TD == 58;
            }
        }
        public bool IsCarPooling
        {
            get
            {
                return TD == 5;
            }
        }
        /// <summary>
        /// True for any TD that is neither of the two values tested by IsTransfer and IsDispo,
        /// including null and the values tested by IsTour, IsCarRental and IsCarPooling.
        /// </summary>
        public bool IsTDUndefined { get { return !IsTransfer && !IsDispo; } }
        public bool IsMezzoE
        {
            get
            {
                // The vehicle category is matched against exact, case-sensitive image file names;
                // null or any other string leaves every IsMezzo flag false.
                if (Categoria == "e.png")
                    return true;
                return false;
            }
        }
        public bool IsMezzoS
        {
            get
            {
                if (Categoria == "s.png")
                    return true;
                return false;
            }
        }
        public bool IsMezzoV
        {
            get
            {
                if (Categoria == "v.png")
                    return true;
                return false;
            }
        }
        public bool IsMezzoB
        {
            get
            {
                if (Categoria == "b.png")
                    return true;
                return false;
            }
        }
        public bool IsMezzoUndefined
        {
            get
            {
                // True when Categoria matches none of the four names, including when it is null.
                return !IsMezzoE && !IsMezzoS && !IsMezzoV && !IsMezzoB;
            }

        }
        public string CatMezzo { get; set; }

        #endregion

        #region AppAutista
        /// <summary>
        /// The checks run in a fixed order and the first true one wins: a trip that is both
        /// concluded and in progress reads as "Terminato", and a shared trip in state 2 reads as
        /// "Da Accettare" even if it is also in progress.
        /// </summary>
        public string Stato
        {
            get
            {
                if (Concluso) { return "Terminato"; }
                if (isStatoCondiviso2) { return "Da Accettare"; }
                if (InCorso) { return "In corso"; }
                if (ViaggioConfermatoAutista) { return "Confermato"; }
                if (notifica) { return "Notificato"; }
                // Counts as assigned only when a non-zero driver ID is set and the vehicle text is
                // non-empty; either one alone falls through to the Prenotato check.
                if (ID_Autista != null && ID_Autista != 0 && !String.IsNullOrEmpty(Mezzo)) { return "Assegnato"; }
                if (Prenotato) { return "Prenotato"; }
                return "Inserito";

            }
        }
        /// <summary>
        /// Text of the status that comes after the current one; concluded trips give an empty
        /// string, and unassigned trips give "Assegnato". The order matches Stato but skips the
        /// shared and booked cases.
        /// </summary>
        public string ProssimoStato
        {
            get
            {
                if (Concluso) { return ""; }
                if (InCorso) { return "Terminato"; }
                if (ViaggioConfermatoAutista) { return "Iniziato"; }
                if (notifica) { return "Confermato"; }
                if (ID_Autista != null && ID_Autista != 0 && !String.IsNullOrEmpty(Mezzo)) { return "Notificato"; }
                return "Assegnato";
            }
        }
        /// <summary>
        /// Enum form of ProssimoStato: a concluded trip returns ViaggiStatus.Terminato rather than
        /// an empty value, and an in-progress trip returns the same value.
        /// </summary>
        public ViaggiStatus ProssimoStatoEnum
        {
            get
            {
                if (Concluso) { return ViaggiStatus.Terminato; }
                if (InCorso) { return ViaggiStatus.Terminato; }
                if (ViaggioConfermatoAutista) { return ViaggiStatus.InCorso; }
                if (notifica) { return ViaggiStatus.Confermato; }
                if (ID_Autista != null && ID_Autista != 0 && !String.IsNullOrEmpty(Mezzo)) { return ViaggiStatus.Notificato; }
                return ViaggiStatus.Assegnato;
            }
        }
        /// <summary>
        /// Negations of Concluso, notifica and ViaggioConfermatoAutista, kept as separate
        /// properties so views can bind to the inverse directly.
        /// </summary>
        public bool NonConcluso
        {
            get
            {
                if (Concluso) { return false; }
                return true;
            }

        }

        public bool NonNotificato
        {
            get
            {
                if (notifica) { return false; }
                return true;
            }

        }
        public bool NonConfermato
        {
            get
            {
                if (ViaggioConfermatoAutista) { return false; }
                return true;
            }

        }
        /// <summary>
        /// Picks a hex colour string by the same priority as Stato: concluded trips first, then
        /// shared state 2, in progress, driver confirmed, notified, assigned, transferred and
        /// received, with a fixed fallback.
        /// </summary>
        public string Colore
        {
            get
            {

                // For concluded trips the payment and billing flags are tried in order: a true
                // RicevutaFiscale, then Contanti, then ProntoFattura, then Fatturato, and a fixed
                // colour when none is set.
                if (Concluso)
                {
                    if (RicevutaFiscale != null)
                    {
                        if (RicevutaFiscale == true)
                        {
                            return "#A9C4F7";
                        }

                    }
                    if (Contanti)
                    {
                        return "#B7CEFC";
                    }
                    if (RicevutaFiscale != null)
                    {
                        if (RicevutaFiscale == true)
                        {
                            return "#CFECEC";
                        }
                    }
                    if (ProntoFattura)
                    {
                        return "#C38EC7";
                    }
                    if (Fatturato)
                    {
                        return "#E9CFEC";

                    }
                    return "#D3D3D3";

                }
                else if (isStatoCondiviso2)
                {
                    return "#FFF";
                }
                else if (InCorso)
                {
                    return "#FAAFBA";
                }
                else if (ViaggioConfermatoAutista)
                {
                    return "#FFF8C6";
                }
                else if (notifica)
                {
                    return "#FFE87C";
                }
                else if (ID_Autista != null && ID_Autista != 0 && !String.IsNullOrEmpty(Mezzo))
                {
                    return "#C3FDB8";
                }
                else if (Trasferito && !isStatoCondiviso2)
                {
                    return "#FDBC60";
                }


                else if (Ricevuto && !isStatoCondiviso2)
                {
                    return "#FFFF00";
                }
                return "#FFF";

            }
        }

        /// <summary>
        /// Ricevuto is tested before Trasferito, so a trip flagged as both gets the colour for
        /// received; neither flag gives the third name.
        /// </summary>
        public string ColoreCondiviso
        {
            get
            {
                if (Ricevuto)
                { return "LightBlue"; }
                if (Trasferito)
                { return "Green"; }
                else
                { return "LightGreen"; }


            }
        }

        #endregion

        /// <summary>
        /// Casts TD to BookingMode; a null TD reads as the enum's default value.
        /// </summary>
        public BookingMode BookingMode
        {
            get
            {
                return (BookingMode)TD.GetValueOrDefault();
            }

        }

        #region CarPooling

        public string NumMaxPasseggeri { get; set; }
        public string NumMaxBagStiva { get; set; }
        public string NumMaxBagMano { get; set; }

        public string CatTitolo { get; set; }

        public decimal? Credito { get; set; }

        public bool? ImportoFissato { get; set; }

        /// <summary>
        /// Filled with a new empty list by CalcolaImporto, which leaves it empty; the list is
        /// otherwise set by whoever loads the trip.
        /// </summary>
        public List<CarPooling_Viaggio_Tratta> Tratte { get; set; }

        #endregion

        #region Stagionali

        public DateTime? ReportArrivalTime { get; set; }
        public DateTime? PickupTime { get; set; }
        public string NazionePickup { get; set; }
        public string NazioneDropOff { get; set; }
        public int IdAliquotaNazione { get; set; }
        public string DescrizioneAliquotaNazione { get; set; }
        public string NaturaAliquotaNazione { get; set; }
        public int IdValutaRichiesta { get; set; }
        public string ValutaRichiesta { get; set; }
        public decimal CambioValutaDaEuro { get; set; }
        public string ValutaListino { get; set; }
        public decimal CambioValutaListino { get; set; }
        #endregion

        #region Passeggeri

        public List<ViaggiPasseggeriWithPasseggero> Passeggeri { get; set; }
        #endregion

        /// <summary>
        /// Parameterless constructor so serializers and bindings can create an empty record and
        /// fill its properties.
        /// </summary>
        public ViaggiModel() { }


        //Metodo di confronto 
        public bool Equals(ViaggiModel viaggio)
        {
            // Serializes both objects with Json.NET and compares the hash codes of the two JSON
            // strings, so every serialized property, including the computed ones, takes part in
            // the result.
            var jsonViaggioOld = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            var jsonViaggioNew = Newtonsoft.Json.JsonConvert.SerializeObject(viaggio);

            var HashOldViaggio = jsonViaggioOld.GetHashCode();
            var HashNewViaggio = jsonViaggioNew.GetHashCode();

            return HashOldViaggio.Equals(HashNewViaggio);

        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: value fields and strings are copied, but Tratte
        /// and Passeggeri still point to the same lists as the original.
        /// </summary>
        public ViaggiModel Clone()
        {
            return (ViaggiModel)base.MemberwiseClone();
        }


        /// <summary>
        /// Walks the pooled trip's legs in order to set this booking's Importo from the legs that
        /// lie between its Partenza and Destinazione; both must be non-null, since Equals is called
        /// on them.
        /// </summary>
        public void CalcolaImporto(CarPooling_Viaggio viaggio)
        {
            this.Tratte = new List<CarPooling_Viaggio_Tratta>();
            bool AssegnaImporto = false;
            // Starts pricing at once only when this booking leaves from the pooled trip's own
            // starting point.
            if (this.Partenza.Equals(viaggio.Partenza)) { AssegnaImporto = true; }
            foreach (var tratta in viaggio.Tratte)
            {
                // Each priced leg overwrites Importo with its own amount plus VAT, so the value
                // left is the last leg's gross amount: amount 100 with Iva 22 gives 122.
                if (AssegnaImporto) { this.Importo = tratta.Importo + (tratta.Importo * (tratta.Iva / 100)); }
                // Pricing begins on the leg after the one arriving at this booking's start.
                // Example with legs A to B, B to C and C to D and a booking from B to D: the first
                // leg only switches pricing on, the second sets Importo, the third overwrites it
                // and then ends the loop.
                if (this.Partenza.Equals(tratta.Destinazione)) { AssegnaImporto = true; }
                // Stops after the leg that reaches this booking's destination; without a match the
                // loop runs to the last leg.
                if (this.Destinazione.Equals(tratta.Destinazione)) { break; }
            }


        }
    }


    public class ViaggiPasseggeri
    {
        public int? Id { get; set; }
        public int IdViaggio { get; set; }
        public string Passeggero { get; set; }
        public string CellularePasseggero { get; set; }
        public string EmailPasseggero { get; set; }
        public string NotePasseggero { get; set; }
        public bool NotificaDettagli { get; set; }
        public int? IdPasseggero { get; set; }
        public int? IdCliente { get; set; }
        public DateTime? CreationDate { get; set; }  
    }

    /// <summary>
    /// Pairs a trip-passenger link record with the full passenger record it refers to.
    /// </summary>
    public class ViaggiPasseggeriWithPasseggero
    {
        public ViaggiPasseggeri ViaggiPasseggeri { get; set; }
        public Passeggeri Passeggero { get; set; }
    }

    public class Passeggeri
    {
        public Int32 IDPasseggero { get; set; }
        public Int32 ID_Cliente { get; set; }
        public String Passeggero { get; set; }
        public Boolean Eliminato { get; set; }
        public String Nome { get; set; }
        public String Cognome { get; set; }
        public String Telefono { get; set; }
        public String Cellulare { get; set; }
        public String Email { get; set; }
        public String Note { get; set; }
        public String Utente { get; set; }
        public String CDC { get; set; }
        public String Commessa { get; set; }
        public String Campo2 { get; set; }
        public String Campo4 { get; set; }
        /// <summary>
        /// New passenger records default to company ID 1 and to enabled, unless the creator sets
        /// other values.
        /// </summary>
        public Int32 IDAzienda { get; set; } = 1;
        public Boolean CreateAccount { get; set; }
        public Boolean Abilitato { get; set; } = true;
    }

    #endregion

    #region Clienti


    public class GetClientiModel
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    public class ClientiModel
    {
        public int IDCliente { get; set; }
        public int ID_Azienda { get; set; }
        public string RagioneSociale { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        /// <summary>
        /// Falls back in steps: a placeholder of dashes when all three parts are empty, "Nome
        /// Cognome" when there is no company name, the company name alone when both person names
        /// are empty, otherwise "R (N C)" for company R and person N C.
        /// </summary>
        public string Intestazione
        {
            get
            {
                if (String.IsNullOrEmpty(RagioneSociale) && String.IsNullOrEmpty(Nome) && String.IsNullOrEmpty(Cognome)) { return "------"; }
                // Only one of the two names may be set here, and the format still inserts the
                // space, so a lone Nome N gives "N " with a trailing space.
                if (String.IsNullOrEmpty(RagioneSociale)) { return String.Format("{0} {1}", Nome, Cognome); }
                if (String.IsNullOrEmpty(Nome) && String.IsNullOrEmpty(Cognome)) { return RagioneSociale; }
                return String.Format("{0} ({1} {2})", RagioneSociale, Nome, Cognome);

            }
        }
        public string Indirizzo { get; set; }
        public string Citta { get; set; }
        public int? Provincia { get; set; }
        public int? Regione { get; set; }
        public string Cap { get; set; }
        public string Nazione { get; set; }
        public string Telefono { get; set; }
        public string Fax { get; set; }
        public string Cellulare { get; set; }
        public string Email { get; set; }
        public string PartitaIva { get; set; }
        public string CodFiscale { get; set; }
        public string SitoWeb { get; set; }
        public string Note { get; set; }
        public bool Eliminato { get; set; }
        public string Utente { get; set; }
        public string Email_Fatturazione { get; set; }
        public string Email_Conferma1 { get; set; }
        public string Email_Conferma2 { get; set; }
        public bool? Fatt_riepilog { get; set; }

        public bool Bloccato { get; set; }
    }

    #endregion

    #region Autisti
    public class AutistiModel
    {
        public int IDAutista { get; set; }
        public int ID_Azienda { get; set; }
        public string RagioneSociale { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        /// <summary>
        /// Same fallback steps and output formats as ClientiModel.Intestazione, applied to the
        /// driver's fields.
        /// </summary>
        public string Intestazione
        {
            get
            {
                if (String.IsNullOrEmpty(RagioneSociale) && String.IsNullOrEmpty(Nome) && String.IsNullOrEmpty(Cognome)) { return String.Format("------", Nome, Cognome); }
                if (String.IsNullOrEmpty(RagioneSociale)) { return String.Format("{0} {1}", Nome, Cognome); }
                if (String.IsNullOrEmpty(Nome) && String.IsNullOrEmpty(Cognome)) { return RagioneSociale; }
                return String.Format("{0} ({1} {2})", RagioneSociale, Nome, Cognome);
            }
        }
        public string Indirizzo { get; set; }
        public string Citta { get; set; }
        public int? Provincia { get; set; }
        public int? Regione { get; set; }
        public string Cap { get; set; }
        public string Telefono { get; set; }
        public string Fax { get; set; }
        public string Cellulare { get; set; }
        public string CellulareS { get; set; }
        public string Email { get; set; }
        public string NomeSkype { get; set; }
        public string PartitaIva { get; set; }
        public string CodFiscale { get; set; }
        public string NumeroPatente { get; set; }
        public string PatenteTipo { get; set; }
        public DateTime? ScadenzaPatente { get; set; }
        public DateTime? ScadenzaKb { get; set; }
        public string Note { get; set; }
        public bool Eliminato { get; set; }
        public string UserName { get; set; }
        public bool? IsCollaboratore { get; set; }
        public int? Voto { get; set; }
        public string Email_Notifica { get; set; }

        public string Marca { get; set; }
        public string Modello { get; set; }
        public string Categoria { get; set; }

        public Guid? Guid { get; set; }

        public bool IsDisponibile { get; set; }

        public string FotoPatente { get; set; }
        public string FotoIscrizioneRuolo { get; set; }
        public string FotoKB { get; set; }
        public string FotoCQC { get; set; }

        public string FotoAutista { get; set; }
        public string VideoPitch { get; set; }


        public Int32? ID_Tipologie_Autista { get; set; }
        public DateTime? ScadenzaCqc { get; set; }


    }

    #endregion

    #region Rilevamenti Presenze

    /// <summary>
    /// An attendance record with a start and an optional end, plus display strings, a tap command
    /// that publishes its ID, and a comparer for ordering records by start time.
    /// </summary>
    public class RilevamentiPresenzeModel : IComparer<RilevamentiPresenzeModel>
    {
        public int IDRilevazione { get; set; }
        public int ID_Autista { get; set; }
        public string Autista { get; set; }

        public DateTime DataInizio { get; set; }
        public DateTime DtInizio
        {
            get { return DataInizio; }
            // Replaces only the date of DataInizio and keeps its hours, minutes and seconds.
            set { DataInizio = new DateTime(value.Year, value.Month, value.Day, DataInizio.Hour, DataInizio.Minute, DataInizio.Second); }
        }
        public TimeSpan OraInizio
        {
            get { return DataInizio.TimeOfDay; }
            // Replaces only the time of DataInizio, to whole seconds, and keeps its date.
            set { DataInizio = new DateTime(DataInizio.Year, DataInizio.Month, DataInizio.Day, value.Hours, value.Minutes, value.Seconds); }
        }

        public string OrarioInizio { get { return DataInizio.ToString("HH:mm"); } }

        public DateTime? DataFine { get; set; }
        public DateTime DtFine
        {
            // A missing end reads as DateTime.MinValue, so pickers bound here always get a value.
            get { return DataFine ?? DateTime.MinValue; }
            // Takes the date from the value and keeps the existing end time; with no end set yet,
            // the time becomes midnight.
            set { DataFine = new DateTime(value.Year, value.Month, value.Day, DataFine?.Hour ?? 0, DataFine?.Minute ?? 0, DataFine?.Second ?? 0); }
        }
        public TimeSpan OraFine
        {
            get { return this.DataFine?.TimeOfDay ?? System.TimeSpan.Zero; }
            set
            {
                // The end is rebuilt on the start date, so a shift from 22:00 to 02:00 would end
                // before it begins; the next line moves it to the following day.
                DataFine = new DateTime(DataInizio.Year, DataInizio.Month, DataInizio.Day, value.Hours, value.Minutes, value.Seconds);
                // Only a strictly earlier time rolls over; an end time equal to the start time
                // stays on the same day, giving a zero-length record.
                if (value < OraInizio) { DataFine = DataFine.Value.AddDays(1); }

            }
        }

        /// <summary>
        /// Empty string when there is no end; otherwise hours and minutes.
        /// </summary>
        public string OrarioFine { get { return DataFine == null ? "" : DataFine.Value.ToString("HH:mm"); } }


        public string DateFormat
        {
            get
            {
                return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(DataInizio.ToString("ddd d MMM yyyy"));
            }
        }

        public string Ora
        {
            get
            {
                // Start and end times joined by " - "; with no end the text ends with a trailing
                // dash and space.
                return String.Format("{0} - {1}", DataInizio.ToString("HH:mm"), DataFine == null ? "" : DataFine.Value.ToString("HH:mm"));
            }
        }

        public string Note { get; set; }
        public bool Eliminato { get; set; }

        public bool Controllato { get; set; }
        public bool InizioControllato { get; set; }

        public string Colore
        {
            get
            {
                // Hex colour chosen only by InizioControllato; Controllato has no effect on it.
                if (InizioControllato == true) { return "#347C17"; }
                else { return "#FF0000"; }
            }
        }

        public Command TapCommand
        {
            get
            {
                // A new Command is built on every read; its parameter goes through
                // Convert.ToInt32, so it must be null, a number or numeric text, and null sends 0.
                return new Command((val) =>
                {
                    // Publishes with this record as sender and the text "IDRilevazione" as message
                    // name, so a subscriber must use the same sender type, message text and int
                    // argument type to receive it.
                    MessagingCenter.Send<RilevamentiPresenzeModel, int>(this, "IDRilevazione", Convert.ToInt32(val));
                });
            }
        }

        /// <summary>
        /// Orders by start time, latest first; equal start times compare as 0.
        /// </summary>
        public int Compare(RilevamentiPresenzeModel x, RilevamentiPresenzeModel y)
        {
            // Reads only the two arguments, never this instance, so any instance can be handed to
            // a sort as the comparer.
            if (x.DataInizio > y.DataInizio)
                return -1;
            else if (x.DataInizio < y.DataInizio)
                return 1;
            else
                return 0;
        }
    }

    public class IDRilevazioneModel
    {
        public int IDRilevazione { get; set; }
    }

    /// <summary>
    /// Payload for saving an attendance record; unlike RilevamentiPresenzeModel, DataFine here is
    /// not nullable, so a caller must supply an end value.
    /// </summary>
    public class InsertPresenzaModel
    {
        public int IDRilevazione { get; set; }
        public int IDAutista { get; set; }
        public DateTime DataInizio { get; set; }
        public DateTime DataFine { get; set; }
        public string Note { get; set; }
    }

    /// <summary>
    /// Paging values plus the driver whose attendance records are requested.
    /// </summary>
    public class GetRilevamentiAutistaModel
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public int IDAutista { get; set; }
    }

    #endregion
}
