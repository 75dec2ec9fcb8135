/*
 * Pairs a company id with its Aliquota, held as a string.
 */
namespace Melbetra
{
    public class GetAliquotaAziendaModel
    {
        public int IDAzienda { get; set; }
        public string Aliquota { get; set; }
    }
}
