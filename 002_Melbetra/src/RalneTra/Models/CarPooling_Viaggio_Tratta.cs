/*
 * Plain data for one trip stage, as held in CarPooling_Viaggio.Tratte; Importo and Iva are decimal
 * to avoid binary rounding.
 */
namespace RalneTra.Models
{
    public class CarPooling_Viaggio_Tratta
    {
        public int Id { get; set; }
        public int IdViaggio { get; set; }
        public string Destinazione { get; set; }
        public decimal Importo { get; set; }
        public decimal Iva { get; set; }
        public int Durata { get; set; }
        public int Ordine { get; set; }
    }
}
