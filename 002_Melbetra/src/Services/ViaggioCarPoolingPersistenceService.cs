/*
 * Keeps one car-pooling trip in Xamarin.Essentials Preferences as JSON under a fixed key. Saving
 * overwrites it, reading deserializes it, and deleting removes it. Every method catches
 * exceptions, logs them to the console, and reports failure as false or null.
 */
using Melbetra.Interfaces;
using RalneTra.Models;
using Newtonsoft.Json;
using System;
using Xamarin.Essentials;

namespace Melbetra.Services
{
    public class ViaggioCarPoolingPersistenceService : IViaggioCarPoolingPersistence
    {
        private string viaggioCarPoolingKey = "current_carpooling_viaggio";

        public ViaggioCarPoolingPersistenceService()
        {
        }

        public bool DeleteStoredViaggio()
        {
            try
            {
                if (Preferences.ContainsKey(viaggioCarPoolingKey))
                {
                    Preferences.Remove(viaggioCarPoolingKey);
                }

                // Deleting when nothing is stored still returns true.
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }

        public CarPooling_Viaggio GetStoredViaggio()
        {
            try
            {
                var stored = Preferences.Get(viaggioCarPoolingKey, "");

                if (!string.IsNullOrEmpty(stored))
                {
                    return JsonConvert.DeserializeObject<CarPooling_Viaggio>(stored);
                }

                // Null means no trip is stored. The catch also returns null when the stored JSON
                // fails to parse.
                return null;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }

        public bool SaveViaggio(CarPooling_Viaggio viaggio)
        {
            try
            {
                var stored = JsonConvert.SerializeObject(viaggio);

                // Set replaces any trip already stored, so only one can be kept at a time.
                Preferences.Set(viaggioCarPoolingKey, stored);

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }
    }
}
