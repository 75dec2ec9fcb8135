/*
 * Synchronous persistence contract for a string-to-object configuration dictionary, a list of
 * Configurazione_Personalizzata_Cliente, the last HomeType shown, and a photo-reminder flag. Save,
 * Delete and Set methods report success as a bool.
 */
using Melbetra.Models;
using System;
using System.Collections.Generic;

namespace Melbetra.Interfaces
{
    public interface IConfigurationPersistence
    {
        Dictionary<string, Object> GetStoredConfiguration();
        bool SaveConfiguration(Dictionary<string, object> configuration);
        bool SaveConfigurazionePersonalizzata(List<Configurazione_Personalizzata_Cliente> configuration);
        List<Configurazione_Personalizzata_Cliente> GetConfigurazionePersonalizzata();
        bool DeleteConfiguration();
        int GetBookingValidityMinutesConfiguration();

        /// <summary>
        /// These getters return untyped object, so callers must cast; only GetConfigurationValue
        /// returns a string.
        /// </summary>
        object GetIDListinoConfiguration();
        object GetMPagamentoConfiguration();
        object GetCondizioniPagamentoConfiguration();
        object GetAlbergoConfiguration();
        object GetTariffarioPdfConfiguration();
        string GetConfigurationValue(string key);

        bool SaveLastHomeVisualized(HomeType homeType);
        HomeType GetLastHomeVisualized();
        bool DeleteLastHomeVisualized();
        bool IsPhotoReminderVisualized();
        bool SetPhotoReminderVisualized(bool visualized);
    }
}
