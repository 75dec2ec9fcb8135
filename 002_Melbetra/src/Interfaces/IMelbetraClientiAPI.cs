/*
 * Lists ClientiSearchModel by a string idAzienda and inserts a lite client, which returns an int.
 */
using Melbetra.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melbetra.Interfaces
{
    public interface IMelbetraClientiAPI
    {
        void UpdateBaseUrlClient();
        Task<List<ClientiSearchModel>> GetClientiByIdAzienda(string idAzienda);
        Task<int> InsertClienteLite(InsertClienteLiteModel body, int idAzienda);
    }
}
