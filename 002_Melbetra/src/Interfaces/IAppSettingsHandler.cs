/*
 * Settings contract with a read-write ID_Azienda, an async InitSettings, and synchronous getters
 * for a Theme and a Feature list.
 */
using Melbetra.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melbetra.Interfaces
{
    public interface IAppSettingsHandler
    {
        string ID_Azienda { get; set; }
        Task InitSettings();
        Theme GetThemeFromAzienda();
        List<Feature> GetAziendaFeatures();
    }
}
