/*
 * A company record with contact, tax and web details and a deleted flag. It also carries a
 * selection flag and a removal command for list display.
 */
using System.Windows.Input;

namespace Melbetra
{
    public class AziendaModel
    {
        public int IDAzienda { get; set; }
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
        public bool Eliminato { get; set; }

        //Selezionato for AziendeDetail
        public bool Selezionato { get; set; }

        /// <summary>
        /// Not stored data: a command that a view can bind to remove this company.
        /// </summary>
        public ICommand RemoveAzienda { get; set; }

    }
}
