/*
 * A fuel refill record. Its date and time live in one nullable backing value, exposed as a full
 * DateTime, a date part, a time part and a title-cased display string. The record also compares
 * refills so that the latest ranks first. The same namespace block holds a dropdown item
 * defaulting to id "-1", a vehicle record and a month/year pair.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Melbetra
{
    public class RifornimentiCarburanteModel : IComparer<RifornimentiCarburanteModel>
    {
        public int IDRifornimento { get; set; }

        public int ID_Azienda { get; set; }

        public string Autista { get; set; }

        /// <summary>
        /// Backing value for Data, Dt and Ora. While unset, Data and Dt read as DateTime.MinValue, and
        /// Ora and DateFormat show that value.
        /// </summary>
        DateTime? _Data { get; set; }

        public DateTime Data
        {
            get
            {
                return _Data ?? DateTime.MinValue;
            }

            set
            {
                _Data = value;
            }
        }

        public DateTime Dt
        {
            get
            {
                return _Data ?? DateTime.MinValue;
            }
            set
            {
                // Keeps the stored hour, minute and second and takes only year, month and day from
                // value. _Data must already be set, or .Value throws InvalidOperationException.
                Data = new DateTime(value.Year, value.Month, value.Day, this._Data.Value.Hour, this._Data.Value.Minute, this._Data.Value.Second);
            }
        }

        public TimeSpan Ora
        {
            get
            {
                var a = Data.TimeOfDay;
                return a;
            }
            set
            {
                // Keeps the stored date and takes only hours, minutes and seconds from value, so
                // days and milliseconds are dropped: 1.02:03:04 sets 02:03:04. As with Dt, _Data
                // must already be set.
                Data = new DateTime(this._Data.Value.Year, this._Data.Value.Month, this._Data.Value.Day, value.Hours, value.Minutes, value.Seconds);
            }
        }

        public string DateFormat
        {
            get
            {
                var textInfo = CultureInfo.CurrentCulture.TextInfo;
                // Day and month names come from the current culture, and ToTitleCase then
                // capitalizes each word, so an abbreviated lower-case day name starts with a
                // capital.
                return textInfo.ToTitleCase($"{Data.ToString("ddd d MMM yyyy HH:mm")}");
            }
        }

        public string Stazione { get; set; }

        public string Indirizzo { get; set; }

        public decimal? Importo { get; set; }

        public string ModalitaPagamento { get; set; }

        public int ID_Auto { get; set; }

        public decimal Km { get; set; }

        public decimal? Litri { get; set; }

        public string Note { get; set; }

        public string Utente { get; set; }

        public bool Eliminato { get; set; }

        public string MezzoCompleto { get; set; }

        /// <summary>
        /// Returns -1 when x has the later Data, 1 when y does, and 0 when both are equal: a later
        /// Data ranks first.
        /// </summary>
        public int Compare(RifornimentiCarburanteModel x, RifornimentiCarburanteModel y)
        {
            // Only Data is compared; records with the same Data tie regardless of their other
            // fields.
            if (x.Data > y.Data)
            {
                return -1;
            }

            if (x.Data < y.Data)
            {
                return 1;
            }

            return 0;
        }
    }

    public class DropDownModule
    {
        /// <summary>
        /// Defaults to "-1" with an empty description when nothing else is assigned.
        /// </summary>
        public string ID { get; set; } = "-1";
        public string Desc { get; set; } = string.Empty;
    }

    public class MezziModel
    {
        public MezziModel() { }
        public int IDMezzo { get; set; }
        public int ID_Azienda { get; set; }
        public string Marca { get; set; }
        public string Modello { get; set; }
        public string Categoria { get; set; }
        public string Targa { get; set; }
        public DateTime? ScadenzaRevisione { get; set; }
        public DateTime? ScadenzaBollo { get; set; }
        public string Licenza { get; set; }
        public DateTime? ScadenzaLicenza { get; set; }
        public string Note { get; set; }
        public bool Eliminato { get; set; }
        public int? ID_Autista { get; set; }
        public string MezzoCompleto { get; set; }
        /// <summary>
        /// Joins brand, model, plate and category with single spaces. A null part leaves an empty
        /// slot: "A", null, "C", "D" gives "A  C D".
        /// </summary>
        public string Intestazione => Marca + " " + Modello + " " + Targa + " " + Categoria;
        public DateTime? ScadenzaAssicurazione { get; set; }
        public decimal? Km { get; set; }
        public string Anno { get; set; }
        public string Colore { get; set; }
        public string Sigla { get; set; }
        public Guid? Guid { get; set; }
        public string FotoMezzo { get; set; }
        public string FotoAssicurazione { get; set; }
        public string FotoLicenza { get; set; }
        public int? FuelType { get; set; }
        public int? Emissioni { get; set; }
        public int? ConfigurazioneVan { get; set; }
    }

    /// <summary>
    /// Month and year pair, with the month as a short.
    /// </summary>
    public class MeseAnnoModel
    {
        public short Mese { get; set; }
        public int Anno { get; set; }
    }
}
