/*
 * Builds the colour map for a company from the values in Theme.Default. A missing company id skips
 * that and falls to a fallback map of black colours. The fallback dictionary also fixes the key
 * set and order that the loop copies. Any exception inside the try is written to the console and
 * answered with that fallback. The REST client built from Globals.MelbetraThemeAPIUrl is not used
 * by GetThemeFromAzienda.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using RestSharp.Authenticators;
using Newtonsoft.Json;
using Melbetra.Interfaces;
using Melbetra.Models;
using System.IO.Compression;

namespace Melbetra.Services
{
    public class ThemeAPIService : IThemeService
    {
        readonly RestClient _client;
        public ThemeAPIService(RestAuthenticator authenticator)
        {
            _client = new RestClient(Globals.MelbetraThemeAPIUrl)
            {
                Authenticator = authenticator
            };
        }

        public async Task<Dictionary<string, string>> GetThemeFromAzienda(string idAzienda)
        {
            // The fallback gives every key the same six-digit hex string, so a failure makes all
            // ten colours "000000".
            var defaultColor = "000000";
            var defaultDictionary = new Dictionary<string, string>
            {
                { "Primary", defaultColor },
                { "PrimaryDark", defaultColor },
                { "PrimaryDarkScuro", defaultColor },
                { "PrimaryDarkLight", defaultColor },
                { "Accent", defaultColor },
                { "SelezioneMezzoColor", defaultColor },
                { "PrimaryDarkDisabled", defaultColor },
                { "PrimaryDarkTextDisabled", defaultColor },
                { "PrimaryDarkBlackTextDisabled", defaultColor },
                { "PrimaryWithAlpha006", defaultColor } 
            };
            try {

                // Only null or "" are rejected. A whitespace id passes and gets the Theme.Default
                // colours.
                if (string.IsNullOrEmpty(idAzienda))
                    throw new Exception("Id azienda non valido");

                var themeDict = new Dictionary<string, string>();
                // idAzienda is not used past the check above, so every valid id gets the same
                // Theme.Default values.
                Theme theme = Theme.Default;

                // The loop walks the fallback's keys, so themeDict ends up with exactly those ten
                // keys. A key added to the fallback but not to this chain would be missing from
                // the result.
                foreach (var item in defaultDictionary)
                {
                    if (item.Key == "Primary")
                        themeDict.Add(item.Key, theme.Primary);
                    else if (item.Key == "PrimaryDark")
                        themeDict.Add(item.Key, theme.PrimaryDark);
                    else if (item.Key == "PrimaryDarkScuro")
                        themeDict.Add(item.Key, theme.PrimaryDarkScuro);
                    else if (item.Key == "PrimaryDarkLight")
                        themeDict.Add(item.Key, theme.PrimaryDarkLight);
                    else if (item.Key == "Accent")
                        themeDict.Add(item.Key, theme.Accent);
                    else if (item.Key == "SelezioneMezzoColor")
                        themeDict.Add(item.Key, theme.SelezioneMezzoColor);
                    else if (item.Key == "PrimaryDarkDisabled")
                        themeDict.Add(item.Key, theme.PrimaryDarkDisabled);
                    else if (item.Key == "PrimaryDarkTextDisabled")
                        themeDict.Add(item.Key, theme.PrimaryDarkTextDisabled);
                    else if (item.Key == "PrimaryDarkBlackTextDisabled")
                        themeDict.Add(item.Key, theme.PrimaryDarkBlackTextDisabled);
                    else if (item.Key == "PrimaryWithAlpha006") 
                        themeDict.Add(item.Key, theme.PrimaryWithAlpha006);
                }


                return themeDict;
            }
            catch (Exception e)
            {
                Console.WriteLine("Qualcosa è andato storto durante la richiesta del tema");
                Console.WriteLine(e);
                // The fallback is handed back itself, not a copy, but it is built anew on every
                // call, so changes by a caller do not carry over.
                return defaultDictionary;
            }
        }
    }
}
