/*
 * Saves, reads and clears a single Theme object, stored as JSON under the "theme" preference key.
 * GetStoredTheme returns null when nothing is saved or the text does not parse, so callers must
 * supply their own default theme. Errors are written to the console and reported as false or null.
 */
using Melbetra.Interfaces;
using Melbetra.Models;
using Newtonsoft.Json;
using System;
using Xamarin.Essentials;

namespace Melbetra.Services
{
    public class ThemePersistenceService : IThemePersistence
    {
        private string key = "theme";
        /// <summary>
        /// Returns true also when no theme was stored.
        /// </summary>
        public bool DeleteStoredTheme()
        {
            try
            {
                if (Preferences.ContainsKey(key))
                    Preferences.Remove(key);

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        public Theme GetStoredTheme()
        {
            try
            {
                string saved_theme = Preferences.Get(key, "");
                if (!string.IsNullOrEmpty(saved_theme))
                {                    
                    var theme = JsonConvert.DeserializeObject<Theme>(saved_theme);
                    return theme;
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
        /// Overwrites any previously saved theme.
        /// </summary>
        public bool SaveTheme(Theme theme)
        {
            try
            {
                string themeNameSerialized = JsonConvert.SerializeObject(theme);
                Preferences.Set(key, themeNameSerialized);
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
