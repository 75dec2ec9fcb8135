/*
 * Static helpers: sorted insertion into an ObservableCollection, and time and decimal conversions
 * that deal with comma and dot separators. It also maps a dictionary onto a model by reflection,
 * builds and strips strings, and adds or removes a percentage on an amount.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Melbetra
{
    class Utils
    {
        public static void AddSortedItemToObservableCollection<T>(System.Collections.ObjectModel.ObservableCollection<T> list, T item, IComparer<T> comparer = null)
        {
            if (comparer == null)
            {
                comparer = Comparer<T>.Default;
            }

            // Inserts before the first element where comparer.Compare(element, item) < 0, or at
            // the end if there is none. With the default comparer, list 5,3,1 and item 4:
            // Compare(5,4) > 0 and Compare(3,4) < 0, so 4 goes in at index 1, giving 5,4,3,1.
            int i;
            for (i = 0; i < list.Count; i++)
            {
                if (comparer.Compare(list[i], item) < 0)
                {
                    break;
                }
            }

            list.Insert(i, item);
        }

        public static string ConvertTimeSpan(TimeSpan ts)
        {
            // Uses only the Hours component, so days are dropped, and minutes are padded to two
            // digits: 1.02:05:00 gives "2,05".
            string h = ts.Hours.ToString();
            string m = ts.Minutes >= 10 ? ts.Minutes.ToString() : "0" + ts.Minutes.ToString();
            string t = h + "," + m;
            return t;
        }
        public static decimal ConvertTimeSpanToDecimal(TimeSpan ts)
        {
            // Days and seconds are ignored; 2:30 becomes 150 minutes, then 2.5 hours.
            // double.ToString uses the current culture and may write a comma, so the comma is
            // swapped for a dot before the invariant parse.
            double h = ts.Hours;
            double m = ts.Minutes;
            m = m + h * 60;
            var min = m / 60;
            string minString = min.ToString();
            minString = minString.Replace(',', '.');
            decimal orePrevedibili = decimal.Parse(minString, CultureInfo.InvariantCulture);
            return orePrevedibili;
        }
        public static decimal ConvertStringToDecimal(string s)
        {
            // Dots become commas, and the text is parsed with Italian culture, whose decimal
            // separator is the comma: "3.5" and "3,5" both give 3.5.
            s = s.Replace('.', ',');
            decimal d = System.Convert.ToDecimal(s, CultureInfo.GetCultureInfo("it"));
            return d;
        }

        public static ClientiModel CastObjToClientiModel(object obj)
        {
            return ((ClientiModel)obj);
        }

        public static AutistiModel CastObjToAutistiModel(object obj)
        {
            return ((AutistiModel)obj);
        }

        public static T ConvertDictionaryToModel<T>(Dictionary<string, Object> dic)
        {
            //convert dictionary to any type
            Type type = typeof(T);
            // T needs a public parameterless constructor.
            var retVal = Activator.CreateInstance(type);

            // Any exception, such as a key with no matching property (prop is null) or a value of
            // the wrong type, ends the loop silently. Properties set before it keep their values
            // and the rest stay at defaults; a null dictionary yields a fresh default instance.
            try
            {
                foreach (var entry in dic)
                {
                    var prop = type.GetProperty(entry.Key);
                    prop.SetValue(retVal, entry.Value);
                }
            }
            catch (Exception)
            {
            }

            return (T)retVal;
        }

        /// <summary>
        /// Every item is followed by a dash, including the last: ["a","b"] gives "a-b-", and an
        /// empty list gives an empty string.
        /// </summary>
        public static string BuildConcatString(List<string> lista)
        {
            string res = string.Empty;
            foreach (var item in lista)
            {
                res += item + "-";
            }

            return res;
        }

        public static List<string> Convert(List<int> lista)
        {
            List<string> outputList = lista.ConvertAll<string>(delegate (int i) { return i.ToString(); });
            return outputList;
        }

        public static string StripHTML(string input)
        {
            // Removes anything between angle brackets and each literal &nbsp; entity. Other
            // entities stay as they are.
            return Regex.Replace(input, "<[^>]+>|&nbsp;", string.Empty);
        }

        public static string ConvertMinutesToOreMinuti(Decimal minutes)
        {
            // 135 gives "2 ore e 15 minuti", 60 gives "1 ore", and 0 gives an empty string.
            var ore = Math.Floor(minutes / 60);
            var minuti = minutes - 60 * ore;
            string s = string.Empty;
            if (ore != 0)
            {
                s = ore.ToString() + " ore";
            }

            if (minuti != 0)
            {
                if (ore != 0)
                {
                    s += " e ";
                }

                s = s + minuti.ToString() + " minuti";
            }

            return s;
        }
        public static decimal CalcolaImporto(decimal valore, int iva_perc)
        {
            // Adds the percentage to the value: 100 at 22 gives 122.
            return valore + ((valore * iva_perc) / 100);
        }
        public static decimal CalcolaImponibile(decimal valore, int iva_perc)
        {
            // Inverse of CalcolaImporto: 122 at 22 gives 100. The 100m keeps the division in
            // decimal, because iva_perc / 100 in int arithmetic would truncate to 0 for any value
            // below 100.
            return valore / (1 + (iva_perc / 100m));
        }
    }
}
