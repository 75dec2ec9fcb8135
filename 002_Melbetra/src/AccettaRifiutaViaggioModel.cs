/*
 * Request payloads for shared trips. One carries a trip, a company, a vehicle category and an
 * origin company; one carries a trip, the collaborator's trip and a company; two carry only a trip
 * id.
 */
namespace Melbetra
{
    public class AcqViaggioCondivisoModel
    {
        public int IDViaggio { get; set; }
        public int IDAzienda { get; set; }
        public string CatMezzo { get; set; }
        public int IDAziendaOrigine { get; set; }
    }

    public class AccRifViaggioCondivisoModel
    {
        public int IDViaggio { get; set; }
        public int IDViaggioCollaboratore { get; set; }
        public int IDAzienda { get; set; }
    }

    public class RifiutaViaggioCondivisoModel
    {
        public int IDViaggio { get; set; }
    }

    public class RiprendiViaggioCondivisoModel
    {
        public int IDViaggio { get; set; }
    }
}
