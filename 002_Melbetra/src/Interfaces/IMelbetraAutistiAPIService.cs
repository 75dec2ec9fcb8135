/*
 * Contract for AutistiModel: list by a string idazienda, fetch by id, and update under an int
 * idAzienda with a success bool.
 */
using Melbetra.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melbetra.Interfaces
{
    public interface IMelbetraAutistiAPIService
    {
        void UpdateBaseUrlClient();
        Task<List<AutistiModel>> GetAllAutistiByAzienda(string idazienda);
        Task<AutistiModel> GetAutistaById(string idautista);
        Task<bool> UpdateAutista(int idAzienda, AutistiModel autista);
    }
}
