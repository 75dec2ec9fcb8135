using System;
using System.Collections.Generic;
using System.IO;
using Melbetra.Interfaces;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra
{
    /// <summary>
    /// The app's strings: the XAML markup {local:Translate Key} and the catalog that view-models
    /// read. The strings ship as one embedded JSON file per language; a key missing in a language
    /// falls back to English, and a key missing there to the key itself.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension, IAppCatalog
    {
        private const string DefaultLanguage = "EN";

        private static readonly Dictionary<string, Dictionary<string, string>> strings = new Dictionary<string, Dictionary<string, string>>();

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider) => GetValue(Text);

        public string GetValue(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            if (Strings(GetLanguage()).TryGetValue(value, out string text) || Strings(DefaultLanguage).TryGetValue(value, out text))
            {
                return text;
            }
            return value;
        }

        /// <summary>Sets the language of the strings; with none, the device's language.</summary>
        public void SetLanguage(string language = null)
        {
            Nostromo.Data.Settings.Catalog.SetLanguage((language ?? System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).ToUpper());
        }

        public void ResetLanguage() => SetLanguage();

        public string GetLanguage() => Nostromo.Data.Settings.Catalog.Language ?? DefaultLanguage;

        private static Dictionary<string, string> Strings(string language)
        {
            lock (strings)
            {
                if (!strings.TryGetValue(language, out Dictionary<string, string> table))
                {
                    using (Stream stream = typeof(TranslateExtension).Assembly.GetManifestResourceStream($"Strings.{language.ToLower()}.json"))
                    {
                        table = stream == null
                            ? new Dictionary<string, string>()
                            : JsonConvert.DeserializeObject<Dictionary<string, string>>(new StreamReader(stream).ReadToEnd());
                    }
                    strings[language] = table;
                }
                return table;
            }
        }
    }
}
