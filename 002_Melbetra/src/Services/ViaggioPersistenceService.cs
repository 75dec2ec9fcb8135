/*
 * Keeps one current ViaggiModel in the device preferences as JSON under a single fixed key. A save
 * overwrites the entry. A get returns null when the entry is missing, empty or unreadable. A
 * delete succeeds even when nothing is stored. Exceptions are logged to the console and returned
 * as false or null.
 */
using System;
using Melbetra.Interfaces;
using Newtonsoft.Json;
using Xamarin.Essentials;
namespace Melbetra.Services
{
    public class ViaggioPersistenceService : IViaggioPersistence
    {
        private string viaggioKey = "current_viaggio";

        public bool DeleteStoredViaggio()
        {
            try
            {
                if (Preferences.ContainsKey(viaggioKey))
                {
                    Preferences.Remove(viaggioKey);
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        public ViaggiModel GetStoredViaggio()
        {
            try
            {
                var value = Preferences.Get(viaggioKey, "");
                if (!string.IsNullOrEmpty(value))
                {
                    return JsonConvert.DeserializeObject<ViaggiModel>(value);
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        public bool SaveViaggio(ViaggiModel viaggi)
        {
            try
            {
                // Serializing null gives the non-empty JSON text "null", so GetStoredViaggio
                // deserializes it back to null rather than treating it as an absent entry.
                var json = JsonConvert.SerializeObject(viaggi);
                Preferences.Set(viaggioKey, json);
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
