/*
 * Builds a Nexi payment page URL from the fixed service constants, the client and contract data,
 * and a MAC over the transaction fields. The url, urlpost and url_back addresses all point at
 * Globals.MelbetraPaymentAPIUrl.
 */
using RalneTra;
using System;

namespace Melbetra.Helpers
{
    public static class NexiHelper
    {
        const string divisa = "EUR";
        const string importo = "0000";
        const string tipoServizio = "paga_multi";
        const string tipoRichiesta = "PP";
        public static string GetNexiUrl(string idCliente, string language, string numContratto, string alias, string macKey)
        {
            string lang = languageMapping(language);
            // The code is "REG_" plus the client id and the local time to the second, so two calls
            // for the same client within one second produce the same code.
            string codTrans = string.Format("REG_{0}_{1:yyyyMMddHHmmss}", idCliente, DateTime.Now);
            string url_si = Globals.MelbetraPaymentAPIUrl + "/PagamentoNexi/Esito";
            string urlpost_si = Globals.MelbetraPaymentAPIUrl + "/payment/nexi/esito";
            string url_back = Globals.MelbetraPaymentAPIUrl + "/PagamentoNexi/Annullo";
            // The MAC input must use the same codTrans, divisa and importo values that are placed
            // in the URL below, followed by macKey.
            string mac = NexiUtils.HashMac("codTrans=" + codTrans + "divisa=" + divisa + "importo=" + importo + macKey);

            string url = Globals.BaseNexiUrl
                + "alias=" + alias
                + "&divisa=" + divisa
                + "&importo=" + importo
                + "&codTrans=" + codTrans
                + "&url=" + url_si
                + "&urlpost=" + urlpost_si
                + "&url_back=" + url_back
                + "&mac=" + mac
                + "&num_contratto=" + numContratto
                + "&tipo_servizio=" + tipoServizio
                + "&tipo_richiesta=" + tipoRichiesta
                + "&languageId=" + lang;

            return url;
        }

        private static string languageMapping(string language)
        {
            // A null or blank language falls back to Italian. Any other unlisted code, such as
            // "de", maps to "ENG".
            if (string.IsNullOrWhiteSpace(language))
                language = "it";

            switch (language.ToLower())
            {
                case "it": return "ITA";
                case "fr": return "FRA";
                case "en":
                default: return "ENG";
            }
        }
    }
}
