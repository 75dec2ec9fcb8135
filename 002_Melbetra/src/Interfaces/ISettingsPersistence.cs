/*
 * Stores app settings locally as groups of save, get and usually delete calls, with save and
 * delete returning bool. It covers three settings models, country, language, a list of seen
 * communications and currency.
 */
using Melbetra.Models;
using System.Collections.Generic;

namespace Melbetra.Interfaces
{
    public interface ISettingsPersistence
    {
        bool SaveFlyingBlueSettings(FlyingBlueSettingsModel fbSettings);
        FlyingBlueSettingsModel GetFlyingBlueSettings();
        bool SaveMilleMigliaSettings(MilleMigliaSettingsModel mmSettings);
        MilleMigliaSettingsModel GetMilleMigliaSettings();
        bool SaveVolareSettings(VolareSettingsModel mmSettings);
        VolareSettingsModel GetVolareSettings();
        bool SaveCountrySetting(Country country);
        Country GetCountrySetting();
        bool DeleteCountrySetting();
        bool SaveLanguageSetting(string language);
        string GetLanguageSetting();
        bool DeleteLanguageSetting();
        bool SaveComunicazioniViste(List<ComunicazioniVisteModel> comunicazioniViste);
        List<ComunicazioniVisteModel> GetComunicazioniViste();
        bool DeleteComunicazioniViste();
        /// <summary>
        /// GetCurrency returns the non-nullable ValuteListini, so it cannot show that nothing is
        /// stored; this separate bool query covers that case.
        /// </summary>
        bool CheckCurrencyChoosed();
        bool SaveCurrency(ValuteListini valuta);
        ValuteListini GetCurrency();
        bool DeleteCurrency();
    }
}
