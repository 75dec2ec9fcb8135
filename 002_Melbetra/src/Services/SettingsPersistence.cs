/*
 * Stores user settings in Preferences, each under its own constant key: three loyalty-programme
 * models, a country, a language, a list of seen communications and a currency. Objects are saved
 * as JSON and the language as a raw string. Most getters return null when nothing is stored or
 * parsing fails. The seen-communications list falls back to an empty list and the currency to EUR.
 * The currency also has a separate flag that SaveCurrency sets and DeleteCurrency clears, so
 * CheckCurrencyChoosed can tell an explicit pick from the EUR fallback.
 */
using Melbetra.Interfaces;
using Melbetra.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace Melbetra.Services
{
    public class SettingsPersistence : ISettingsPersistence
    {
        /// <summary>
        /// These strings are the preference keys; changing one makes values saved under the old key
        /// unreachable.
        /// </summary>
        const string flyingblue_settings_key = "flyingblue_settings_key";
        const string millemiglia_settings_key = "millemiglia_settings_key";
        const string volare_settings_key = "volare_settings_key";
        const string number_country_settings_key = "number_country_settings_key";
        const string language_country_settings_key = "language_country_settings_key";
        const string comunicazioni_viste_settings_key = "comunicazioni_viste_settings_key";
        const string currency_settings_key = "currency_settings_key";
        const string currency_settings_choosed_key = "currency_settings_choosed_key";

        /// <summary>
        /// Null both when nothing is saved and when the stored JSON does not parse, so callers
        /// cannot tell the two apart.
        /// </summary>
        public FlyingBlueSettingsModel GetFlyingBlueSettings()
        {
            try
            {
                string saved_themeName = Preferences.Get(flyingblue_settings_key, "");
                if (!string.IsNullOrEmpty(saved_themeName))
                {
                    return JsonConvert.DeserializeObject<FlyingBlueSettingsModel>(saved_themeName);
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
        /// Replaces the whole stored model; a null model is stored as "null" and reads back as
        /// null.
        /// </summary>
        public bool SaveFlyingBlueSettings(FlyingBlueSettingsModel fbSettings)
        {
            try
            {
                var fbSettingsObject = JsonConvert.SerializeObject(fbSettings);
                Preferences.Set(flyingblue_settings_key, fbSettingsObject);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Same pattern as GetFlyingBlueSettings, under its own key.
        /// </summary>
        public MilleMigliaSettingsModel GetMilleMigliaSettings()
        {
            try
            {
                string saved_themeName = Preferences.Get(millemiglia_settings_key, "");
                if (!string.IsNullOrEmpty(saved_themeName))
                {
                    return JsonConvert.DeserializeObject<MilleMigliaSettingsModel>(saved_themeName);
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
        /// Replaces the whole stored model.
        /// </summary>
        public bool SaveMilleMigliaSettings(MilleMigliaSettingsModel mmSettings)
        {
            try
            {
                var mmSettingsObject = JsonConvert.SerializeObject(mmSettings);
                Preferences.Set(millemiglia_settings_key, mmSettingsObject);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Same pattern as the other loyalty settings: null when absent or unparseable.
        /// </summary>
        public VolareSettingsModel GetVolareSettings()
        {
            try
            {
                string saved_themeName = Preferences.Get(volare_settings_key, "");
                if (!string.IsNullOrEmpty(saved_themeName))
                {
                    return JsonConvert.DeserializeObject<VolareSettingsModel>(saved_themeName);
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
        /// Replaces the whole stored model.
        /// </summary>
        public bool SaveVolareSettings(VolareSettingsModel fbSettings)
        {
            try
            {
                var fbSettingsObject = JsonConvert.SerializeObject(fbSettings);
                Preferences.Set(volare_settings_key, fbSettingsObject);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }
        /// <summary>
        /// Null when no country is saved or the JSON fails to parse.
        /// </summary>
        public Country GetCountrySetting()
        {
            try
            {
                string saved_country = Preferences.Get(number_country_settings_key, "");
                if (!string.IsNullOrEmpty(saved_country))
                {
                    return JsonConvert.DeserializeObject<Country>(saved_country);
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

        public bool SaveCountrySetting(Country country)
        {
            try
            {
                var response = JsonConvert.SerializeObject(country);
                Preferences.Set(number_country_settings_key, response);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Remove is called without a ContainsKey check; the result is true unless Preferences
        /// throws.
        /// </summary>
        public bool DeleteCountrySetting()
        {
            try
            {
                Preferences.Remove(number_country_settings_key);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Stored as a raw string, not JSON, unlike the other settings.
        /// </summary>
        public bool SaveLanguageSetting(string language)
        {
            try
            {
                Preferences.Set(language_country_settings_key, language);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// A saved empty string reads back as null, the same as an unsaved language.
        /// </summary>
        public string GetLanguageSetting()
        {
            try
            {
                string saved_language = Preferences.Get(language_country_settings_key, "");
                if (!string.IsNullOrEmpty(saved_language))
                    return saved_language;
                else
                    return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        public bool DeleteLanguageSetting()
        {
            try
            {
                Preferences.Remove(language_country_settings_key);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Replaces the whole list; to add one entry, read the list, append to it and save it
        /// again.
        /// </summary>
        public bool SaveComunicazioniViste(List<ComunicazioniVisteModel> comunicazioniViste)
        {
            try
            {
                var response = JsonConvert.SerializeObject(comunicazioniViste);
                Preferences.Set(comunicazioni_viste_settings_key, response);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Gives an empty list, never null, both when nothing is saved and when parsing fails, so
        /// callers can iterate directly. Each call returns a new list object.
        /// </summary>
        public List<ComunicazioniVisteModel> GetComunicazioniViste()
        {
            try
            {
                string saved_comunicazioni = Preferences.Get(comunicazioni_viste_settings_key, "");
                if (!string.IsNullOrEmpty(saved_comunicazioni))
                {
                    return JsonConvert.DeserializeObject<List<ComunicazioniVisteModel>>(saved_comunicazioni);
                }
                else
                {
                    return new List<ComunicazioniVisteModel>();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return new List<ComunicazioniVisteModel>();
            }
        }

        public bool DeleteComunicazioniViste()
        {
            try
            {
                Preferences.Remove(comunicazioni_viste_settings_key);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// The two writes are separate. If the flag write throws after the currency write, the
        /// currency stays stored without the flag and false is returned.
        /// </summary>
        public bool SaveCurrency(ValuteListini valuta)
        {
            try
            {
                var response = JsonConvert.SerializeObject(valuta);
                Preferences.Set(currency_settings_key, response);
                Preferences.Set(currency_settings_choosed_key, true);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Falls back to EUR when nothing is saved or parsing fails, so this result alone cannot
        /// show whether EUR was chosen; use CheckCurrencyChoosed for that.
        /// </summary>
        public ValuteListini GetCurrency()
        {
            try
            {
                string saved_currency = Preferences.Get(currency_settings_key, "");
                if (!string.IsNullOrEmpty(saved_currency))
                {
                    return JsonConvert.DeserializeObject<ValuteListini>(saved_currency);
                }
                else
                {
                    return ValuteListini.EUR;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return ValuteListini.EUR;
            }
        }

        /// <summary>
        /// Removes both the currency and the flag, so afterwards GetCurrency returns EUR and
        /// CheckCurrencyChoosed returns false.
        /// </summary>
        public bool DeleteCurrency()
        {
            try
            {
                Preferences.Remove(currency_settings_key);
                Preferences.Remove(currency_settings_choosed_key);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// True only after a SaveCurrency that got as far as writing the flag, with no
        /// DeleteCurrency since.
        /// </summary>
        public bool CheckCurrencyChoosed()
        {
            try
            {
                bool saved_currency = Preferences.Get(currency_settings_choosed_key, false);                
                return saved_currency;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }
    }
}
