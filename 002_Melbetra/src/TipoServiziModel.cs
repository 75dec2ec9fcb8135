using System.Windows.Input;

namespace Melbetra
{
    /// <summary>
    /// A service type record that also carries place fields (name, address, coordinates, province)
    /// and picks a display text in Desc. TourCellModel adds a title and a command that opens tour
    /// details.
    /// </summary>
    public class TipoServizi
    {
        public TipoServizi() { }

        public int? IDTipoServizio { get; set; }
        public int? Id { get; set; }
        public int? ID_Azienda { get; set; }
        public int? IDAzienda { get; set; }
        public string TipoServizio { get; set; }
        public string Descrizione { get; set; }
        public string Desc
        {
            get
            {
                // Ore.ToString() on a null int? is empty, so this branch runs exactly when Ore has
                // a value. Descrizione "X" with Ore 4 and Km null gives " X Ore: 4 - Km: ".
                if (!string.IsNullOrEmpty(this.Ore.ToString()))
                {
                    return string.Format(" {0} Ore: {1} - Km: {2}", this.Descrizione, this.Ore.ToString(), this.Km.ToString());
                }
                // Without Ore, falls back to TipoServizio, then Name, then an empty string.
                if (!string.IsNullOrEmpty(this.TipoServizio))
                {
                    return this.TipoServizio;
                }
                if (!string.IsNullOrEmpty(this.Name))
                {
                    return this.Name;
                }
                return "";
            }
        }
        public bool? Eliminato { get; set; }
        public bool? IsDisposizione { get; set; }
        public int? Ore { get; set; }
        public int? Km { get; set; }
        public string Link { get; set; }
        public string Partenza { get; set; }

        public string Name { get; set; }
        public string Address { get; set; }
        public double? Lat { get; set; }
        public double? Lng { get; set; }
        public string Fav_type { get; set; }
        public string Error { get; set; }
        public bool? IsValid { get; set; }
        public string Provincia { get; set; }
    }

    public class TourCellModel : TipoServizi
    {
        public string Titolo { get; set; }

        public ICommand OpenTourDetail { get; set; }
    }
}
