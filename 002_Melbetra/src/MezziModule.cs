/*
 * Carries one record's values in settable auto-properties, with no validation or behaviour.
 */
using System;

namespace Melbetra
{
    public class MezziModule
    {
        public MezziModule() { }

        public int IDMezzo { get; set; }
        public int ID_Azienda { get; set; }
        public string Marca { get; set; }
        public string Modello { get; set; }
        public string Categoria { get; set; }
        public string Targa { get; set; }
        /// <summary>
        /// Nullable dates keep an absent value as null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? ScadenzaRevisione { get; set; }
        public DateTime? ScadenzaBollo { get; set; }
        public string Licenza { get; set; }
        public DateTime? ScadenzaLicenza { get; set; }
        public string Note { get; set; }
        public bool Eliminato { get; set; }
        public int? ID_Autista { get; set; }
        /// <summary>
        /// Stored as given; nothing here builds it from the other properties.
        /// </summary>
        public string MezzoCompleto { get; set; }
    }
}
