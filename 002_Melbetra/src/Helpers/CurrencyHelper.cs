/*
 * Maps currency codes, given as text or as ValuteListini values, to display symbols and enum
 * values, and scales an amount by a euro exchange rate. Each lookup falls back to the euro for any
 * code it does not list.
 */
using RalneTra;
using Melbetra.Models;

namespace Melbetra.Helpers
{
    public static class CurrencyHelper
    {
        public static string GetCurrencySymbol(string currency)
        {
            // Matching ignores case, so "usd" gives "$", and a null code throws from ToUpper.
            switch (currency.ToUpper())
            {
                case "GBP": return "£";
                case "CHF": return "₣";
                case "USD": return "$";
                case "EUR":
                default: return "€";
            }
        }

        public static string GetCurrencySymbol(ValuteListini currency)
        {
            switch (currency)
            {
                case ValuteListini.GBP: return "£";
                case ValuteListini.CHF: return "₣";
                case ValuteListini.USD: return "$";
                case ValuteListini.EUR:
                default: return "€";
            }
        }

        public static ValuteListini GetValutaFromString(string currency)
        {
            switch (currency.ToUpper())
            {
                case "GBP": return ValuteListini.GBP;
                case "CHF": return ValuteListini.CHF;
                case "USD": return ValuteListini.USD;
                case "EUR":
                default: return ValuteListini.EUR;
            }
        }

        /// <summary>
        /// The result is importo times exchangeRateEuro, so 100 at a rate of 1.1 gives 110.
        /// </summary>
        public static decimal CheckAndExchangeImportoEuro(decimal importo, string valutaRichiesta, decimal exchangeRateListino, string valutaListino, decimal exchangeRateEuro)
        {
            importo = importo * exchangeRateEuro;
            return importo;
        }
    }
}
