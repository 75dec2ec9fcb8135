/*
 * A trip model plus display names: RagioneSociale, the company and collaborator company names, and
 * the client's and its master's RagioneSociale.
 */
namespace Melbetra
{
    public class ViaggiClient : ViaggiModel
    {
        public string RagioneSociale { get; set; }
        public string Azienda { get; set; }
        public string NomeAzienda { get; set; }
        public string NomeAziendaCollaboratore { get; set; }
        public string ClienteRagioneSociale { get; set; }
        public string ClienteRagioneSocialeMaster { get; set; }
    }
}
