/*
 * Persists app configuration in Xamarin.Essentials Preferences as JSON strings under fixed keys.
 * The main configuration is one Dictionary<string, object> that SaveConfiguration writes whole and
 * GetStoredConfiguration reads back. Each specific getter calls GetStoredConfiguration again, so
 * every read re-parses the stored JSON. A separate list of customer-specific settings, the last
 * home type and a photo-reminder flag sit under their own keys. Failures are caught, written to
 * the console and reported as false, null or a default value.
 */
using Melbetra.Interfaces;
using Melbetra.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace Melbetra.Services
{
    public class ConfigurationPersistenceService : IConfigurationPersistence
    {
        /// <summary>
        /// These strings are the preference keys, so changing one leaves values already stored
        /// under the old key unreachable.
        /// </summary>
        string configurationKey = "current_configuration";
        string configurazionepersonalizzataKey = "current_configurazione_personalizzata";
        string lastHomeVisualizedKey = "last_home_visualized_key";
        string photoReminderVisualized = "photo_reminder_visualized";
        /// <summary>
        /// Only the main configuration is removed; the custom list, last home and reminder flag
        /// stay. The method returns true even when nothing was stored.
        /// </summary>
        public bool DeleteConfiguration()
        {
            try
            {
                if (Preferences.ContainsKey(configurationKey))
                    Preferences.Remove(configurationKey);

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException when "Albergo" is absent, including when nothing
        /// has been saved and the dictionary is empty. The value is returned as Json.NET produced
        /// it, e.g. a long for a whole number or a string for text; the getters below work the same
        /// way.
        /// </summary>
        public object GetAlbergoConfiguration()
        {
            var configDictionary = GetStoredConfiguration();
            return configDictionary["Albergo"];
        }

        public int GetBookingValidityMinutesConfiguration()
        {
            var configDictionary = GetStoredConfiguration();
            // The default is 480 when the key is missing. Convert.ToInt32 accepts the long that
            // Json.NET produces or a numeric string: {"Tempo_inserimento": 30} gives 30, and an
            // absent key gives 480. Text such as "abc" throws FormatException, which is not caught
            // here.
            int returnValue = 480;

            if (configDictionary.TryGetValue("Tempo_inserimento", out var minutes))
                returnValue = Convert.ToInt32(minutes);

            return returnValue;
        }

        public object GetCondizioniPagamentoConfiguration()
        {
            var configDictionary = GetStoredConfiguration();
            return configDictionary["CondizioniPagamento"];
        }

        public object GetIDListinoConfiguration()
        {
            var configDictionary = GetStoredConfiguration();
            return configDictionary["ID_Listino"];
        }

        public object GetMPagamentoConfiguration()
        {
            var configDictionary = GetStoredConfiguration();
            return configDictionary["MPagamento"];
        }

        /// <summary>
        /// A missing key and a null value both give "", so callers cannot tell them apart. Non-null
        /// values are turned into text with ToString.
        /// </summary>
        public string GetConfigurationValue(string key)
        {
            var configDictionary = GetStoredConfiguration();
            if (configDictionary.ContainsKey(key))
                return configDictionary[key]?.ToString() ?? "";
            else
                return "";
        }

        /// <summary>
        /// Returns an empty dictionary when nothing is saved and null when the stored text fails to
        /// parse.
        /// </summary>
        public Dictionary<string, object> GetStoredConfiguration()
        {
            try
            {
                string saved_config = Preferences.Get(configurationKey, "");
                if (!string.IsNullOrEmpty(saved_config))
                {
                    var config = JsonConvert.DeserializeObject<Dictionary<string, object>>(saved_config);
                    return config;
                }
                else
                {
                    return new Dictionary<string, object>();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }
        /// <summary>
        /// Unlike GetStoredConfiguration, this returns null both when nothing is saved and when
        /// parsing fails.
        /// </summary>
        public List<Configurazione_Personalizzata_Cliente> GetConfigurazionePersonalizzata()
        {
            try
            {
                string saved_config = Preferences.Get(configurazionepersonalizzataKey, "");
                if (!string.IsNullOrEmpty(saved_config))
                {
                    var config = JsonConvert.DeserializeObject<List<Configurazione_Personalizzata_Cliente>>(saved_config);
                    return config;
                }
                else
                    return null;

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        public object GetTariffarioPdfConfiguration()
        {
            var configDictionary = GetStoredConfiguration();
            return configDictionary["Tariffario_Pdf"];
        }

        /// <summary>
        /// Replaces the whole stored configuration, so any key not in the new dictionary is gone
        /// afterwards.
        /// </summary>
        public bool SaveConfiguration(Dictionary<string, object> configuration)
        {

            try
            {
                string serializeConfig = JsonConvert.SerializeObject(configuration);
                Preferences.Set(configurationKey, serializeConfig);

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }


        }

        public bool SaveConfigurazionePersonalizzata(List<Configurazione_Personalizzata_Cliente> configuration)
        {
            try
            {
                string serializeConfig = JsonConvert.SerializeObject(configuration);
                Preferences.Set(configurazionepersonalizzataKey, serializeConfig);

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        public bool SaveLastHomeVisualized(HomeType homeType)
        {
            try
            {
                string serializeConfig = JsonConvert.SerializeObject(homeType);
                Preferences.Set(lastHomeVisualizedKey, serializeConfig);

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Falls back to HomeType.Default both when nothing is saved and when the stored text fails
        /// to parse.
        /// </summary>
        public HomeType GetLastHomeVisualized()
        {
            try
            {
                string saved_config = Preferences.Get(lastHomeVisualizedKey, "");
                if (!string.IsNullOrEmpty(saved_config))
                {
                    var config = JsonConvert.DeserializeObject<HomeType>(saved_config);
                    return config;
                }
                else
                    return HomeType.Default;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return HomeType.Default;
            }
        }

        public bool DeleteLastHomeVisualized()
        {
            try
            {
                if (Preferences.ContainsKey(lastHomeVisualizedKey))
                    Preferences.Remove(lastHomeVisualizedKey);

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// The flag is stored as a plain bool, not JSON, and reads false until
        /// SetPhotoReminderVisualized(true) has run.
        /// </summary>
        public bool IsPhotoReminderVisualized()
        {
            try
            {
                var saved_config = Preferences.Get(photoReminderVisualized, false);
                return saved_config;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        public bool SetPhotoReminderVisualized(bool visualized)
        {
            try
            {
                Preferences.Set(photoReminderVisualized, visualized);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }
    }
}
