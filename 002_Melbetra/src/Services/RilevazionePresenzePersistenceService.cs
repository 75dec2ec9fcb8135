/*
 * Keeps at most one attendance record, the current shift, as JSON under a single preference key.
 * InsertRilevazione overwrites it, GetStoredRilevazione reads it back, and DeleteRilevazione
 * clears it. Errors are written to the console and reported as false or null.
 */
using Melbetra.Interfaces;
using Melbetra.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace Melbetra.Services
{
    public class RilevazionePresenzePersistenceService : IRilevazionePresenzePersistence
    {
        string rilevazioneKey = "current_rilevazione_presenza";
        /// <summary>
        /// Returns true even when no record was stored.
        /// </summary>
        public bool DeleteRilevazione()
        {
            try
            {
                if (Preferences.ContainsKey(rilevazioneKey))
                    Preferences.Remove(rilevazioneKey);

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Null means either no record is stored or the stored text failed to parse.
        /// </summary>
        public RilevamentiPresenzeModel GetStoredRilevazione()
        {
            try
            {
                string saved_rilevazione = Preferences.Get(rilevazioneKey, "");
                if (!string.IsNullOrEmpty(saved_rilevazione))
                {                    
                    var rilevazione = JsonConvert.DeserializeObject<RilevamentiPresenzeModel>(saved_rilevazione);
                    return rilevazione;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// Overwrites any earlier record, since there is only one slot. A null record is stored as
        /// the JSON text "null", which GetStoredRilevazione reads back as null.
        /// </summary>
        public bool InsertRilevazione(RilevamentiPresenzeModel rilevazione)
        {

            try
            {
                string rilevazioneSerialized = JsonConvert.SerializeObject(rilevazione);
                Preferences.Set(rilevazioneKey, rilevazioneSerialized);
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
