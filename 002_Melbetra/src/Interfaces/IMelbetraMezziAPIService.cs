/*
 * Contract for MezziModel: list, fetch, categories and update. Unlike the Autisti contract, the
 * update takes idAzienda as a string.
 */
using Melbetra.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melbetra.Interfaces
{
    public interface IMelbetraMezziAPIService
    {
        void UpdateBaseUrlClient();
        Task<List<MezziModel>> GetAllMezziByAzienda(string idazienda);
        Task<MezziModel> GetMezzoById(string idmezzo);
        Task<List<CategorieMezziModel>> GetCategorie();
        Task<bool> UpdateMezzo(string idAzienda, MezziModel mezzo);
    }
}
