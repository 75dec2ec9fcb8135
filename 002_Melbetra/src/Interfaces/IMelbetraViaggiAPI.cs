/*
 * Contract for calls around ViaggiModel and related models. Most calls return a Task, but
 * CalculateViaggio is synchronous and UpdateBaseUrlClient returns nothing. Ids are int in some
 * calls and string in others, so callers must match each signature.
 */
using Melbetra.Models;
using System.Threading.Tasks;

namespace Melbetra.Interfaces
{
    public interface IMelbetraViaggiAPI
    {
        void UpdateBaseUrlClient();
        ViaggiResponse CalculateViaggio(CalculateCostRequest costRequest, string idazienda);
        /// <summary>
        /// Takes the API key on each call and returns a plain string rather than a model, as
        /// ReverseGeocoding does.
        /// </summary>
        Task<string> GetDirections(string apikey, string origin, string destination, System.DateTime departuretime);
        Task<ViaggiResponse> GetListaMezzi();
        Task<System.Collections.Generic.List<ViaggiModel>> GetViaggiConclusi();
        Task<System.Collections.Generic.List<ViaggiModel>> GetViaggiNonConclusi();
        Task<System.Collections.Generic.List<ViaggiModel>> GetViaggiConclusiAutista(int idAutista);
        Task<System.Collections.Generic.List<ViaggiModel>> GetViaggiNonConclusiAutista(int idAutista);
        /// <summary>
        /// Only dateFrom must be passed, and it may be null: a call with id "5" and null leaves
        /// dateTo null and finished false.
        /// </summary>
        Task<System.Collections.Generic.List<ViaggiModel>> GetViaggiAdmin(string idAzienda, System.DateTime? dateFrom,
            System.DateTime? dateTo = null, bool finished = false);
        /// <summary>
        /// ViaggiStatus runs from 0 to 16 with no 10, so casting 10 yields an undefined enum value.
        /// </summary>
        Task<bool> UpdateStatusViaggio(int idViaggio, int idAzienda, ViaggiStatus status);

        Task<System.Collections.Generic.List<RifornimentiCarburanteModel>> GetRifornimentiCarburante(int pageIndex, int pageSize);
        Task<bool> InsertRifornimentoCarburante(RifornimentiCarburanteModel rcm);

        Task<System.Collections.Generic.List<SelezioneMezzoAutistaModel>> GetMezziDD();

        Task<System.Collections.Generic.List<ViaggiModel>> GetViaggiConclusiMezzo(AutistiModel autistaModel);
        Task<AutistiModel> GetAutista(int? idAutista);

        /// <summary>
        /// Deletion returns a string, unlike the bool returned by UpdateStatusViaggio.
        /// </summary>
        Task<string> DeleteViaggio(int idViaggio, int idCliente, int idAzienda);

        Task<ViaggiResponse> GetTargaForMezzo(string idmezzo);

        Task<ViaggiResponse> GetAlias(string idcliente, string idazienda);

        Task<string> ReverseGeocoding(string apikey, string address);

        Task<ViaggiResponse> GetAziendaInfo(string idazienda);

        /// <summary>
        /// Both methods take four strings for coordinates and ids, but in different orders: lat and
        /// lng come first here and last in GetMinutesCliente. Swapping them still compiles.
        /// </summary>
        Task<ViaggiResponse> GetMinutesForArea(string lat, string lng, string idcliente, string idazienda, string token);
        Task<ViaggiResponse> GetMinutesCliente(string idCliente, string idAzienda, string lat, string lng);

        Task<string[]> GetApiKeys(string idAzienda);
        Task<System.Collections.Generic.IEnumerable<ViaggiCondivisiCellModel>> GetViaggiCondivisiCells(GetViaggiPerGiornoModel dtm);
        Task<bool> CheckAddressAllowed(string idAzienda, string latitude, string longitude);
        Task<string> GetComunicazione(string idViaggio, string idAziendaViaggio, string idAzienda);

        Task<System.Collections.Generic.List<ViaggiClient>> GetViaggiAdminHome(string idAzienda);

        Task<ViaggiModel> GetViaggio(int ID_Viaggio, int idAzienda);

        /// <summary>
        /// Returns an untyped string-to-object dictionary, so callers must cast each entry.
        /// </summary>
        Task<System.Collections.Generic.Dictionary<string, object>> AccettaModificheViaggio(int idAzienda, AccRifViaggioCondivisoModel rvcm);
    }
}
