/*
 * Plain data classes for a company record, its credential set and its add-on switches, holding
 * values only with no behavior or validation.
 */
namespace RalneTra.Models
{
    public class Azienda
    {
        /// <summary>
        /// Nullable, so null stands for no value, distinct from 0 or false; the other nullable ints
        /// and bools here work the same way.
        /// </summary>
        public int? IDAzienda { get; set; }
        public string Nome { get; set; }
        public string Citta { get; set; }
        public string Indirizzo { get; set; }
        public string Telefono { get; set; }
        public string Cellulare { get; set; }
        public string Email { get; set; }
        public string PIva { get; set; }
        public string CFiscale { get; set; }
        public string Logo { get; set; }
        public string Web { get; set; }
        public bool? Eliminato { get; set; }
        public string Firma { get; set; }
        public string Codice { get; set; }
        public string Civico { get; set; }
        public string Nazione { get; set; }
        public string NomeCommerciale { get; set; }
        public bool? Premium { get; set; }
        public int? DelayPercentage { get; set; }
        public bool? Certified { get; set; }
        public string VideoPitch { get; set; }
    }

    public class AdeCredentials
    {
        /// <summary>
        /// Not nullable, unlike IDAzienda, so an unset value reads as 0 rather than null.
        /// </summary>
        public int IdAzienda { get; set; }
        public string AeUser { get; set; }
        public string AePassword { get; set; }
        public string AePin { get; set; }
    }

    public class ConfigurazioneAddons
    {
        public int Id { get; set; }
        public int Id_Azienda { get; set; }
        /// <summary>
        /// A plain bool, so an unset value defaults to false.
        /// </summary>
        public bool Billy { get; set; }
    }

}
