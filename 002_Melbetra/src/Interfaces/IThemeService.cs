/*
 * Fetches a company's theme by string id as string key-value pairs, asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melbetra.Interfaces
{
    public interface IThemeService
    {
        Task<Dictionary<string, string>> GetThemeFromAzienda(string idAzienda);
    }
}
