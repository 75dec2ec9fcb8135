/*
 * Holds standalone helpers for sorted insertion, time-span and minute formatting, decimal parsing
 * with Italian separators, reflection-based model filling and VAT arithmetic.
 */
using Melbetra.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Melbetra.Helpers
{
    internal class Utils
    {
        //List extensions

        public static void AddSortedItemToObservableCollection<T>(System.Collections.ObjectModel.ObservableCollection<T> list, T item, IComparer<T> comparer = null)
        {
            if (comparer == null)
                comparer = System.Collections.Generic.Comparer<T>.Default;

            int i = 0;
            // A linear scan finds the first element not less than item, so a new item goes before
            // any equal ones. For example, inserting 3 into [1,3,5] stops at index 1. The list
            // must already be sorted by the same comparer.
            while (i < list.Count && comparer.Compare(list[i], item) < 0)
                i++;

            list.Insert(i, item);
        }


        public static string ConvertTimeSpan(TimeSpan ts)
        {
            // Only the Hours and Minutes components are used, so days are dropped. For example, 1
            // h 5 min gives "1,05".
            string hours = ts.Hours.ToString();
            string minutes = ts.Minutes >= 10 ? ts.Minutes.ToString() : "0" + ts.Minutes.ToString();
            string text = hours + "," + minutes;

            return text;
        }

        public static decimal ConvertTimeSpanToDecimal(TimeSpan ts)
        {
            var hours = (double)ts.Hours;
            var minutes = (double)ts.Minutes;

            minutes = minutes + (hours * 60);

            // The double is formatted in the current culture, so a comma separator is turned into
            // a dot before the invariant parse. For example, 1 h 30 min gives 90/60 = 1.5.
            string result = (minutes / 60).ToString();
            result = result.Replace(',', '.');

            decimal value = decimal.Parse(result, System.Globalization.CultureInfo.InvariantCulture);

            return value;
        }

        public static decimal ConvertStringToDecimal(string s)
        {
            // Dots become commas so that Italian-culture parsing reads them as decimal separators.
            // Both "12.50" and "12,50" give 12.50.
            s = s.Replace('.', ',');
            decimal d = System.Convert.ToDecimal(s, CultureInfo.GetCultureInfo("it"));
            return d;
        }

        public static ClientiModel CastObjToClientiModel(object obj)
        {
            return (ClientiModel)obj;
        }

        public static AutistiModel CastObjToAutistiModel(object obj)
        {
            return (AutistiModel)obj;
        }

        public static T ConvertDictionaryToModel<T>(Dictionary<string, object> dic)
        {     
            Type type = typeof(T);
            // T needs a public parameterless constructor, and each key must name a writable public
            // property of a compatible type. The first failure silently ends the loop, so only the
            // earlier keys are set.
            var unk = Activator.CreateInstance(type);
            try
            {
                foreach (KeyValuePair<string, object> pair in dic)
                    type.GetProperty(pair.Key).SetValue(unk, pair.Value);
            }
            catch (Exception)
            {
            }
            return (T)unk;
        }

        public static string BuildConcatString(List<string> lista)
        {
            string s = string.Empty;
            foreach(string si in lista)
            {
                // Every item gets a trailing dash, so ["a","b"] gives "a-b-".
                s += si + "-";
            }
            return s;
        }

        public static List<string> Convert(List<int> lista)
        {
            List<string> stringList = lista.ConvertAll(i => i.ToString());
            return stringList;
        }

        public static String StripHTML(String input)
        {
            // Removes anything between angle brackets and the literal "&nbsp;" only; other
            // entities remain.
            return Regex.Replace(input, @"<[^>]+>|&nbsp;", string.Empty);
        }

        public static string ConvertMinutesToOreMinuti(decimal minutes)
        {
            // For 135, this gives 2 hours with 15 left, so "2 ore e 15 minuti". An input of 60
            // gives "1 ore", and 0 gives an empty string.
            decimal hours = Math.Floor(minutes / 60);
            decimal rimanenti = minutes - (hours * 60);
            
            string val = string.Empty;
            if (hours != 0)
            {
                val = hours.ToString() + " ore";
            }
            if (rimanenti != 0)
            {
                if (hours != 0)
                    val += " e ";
                val += rimanenti.ToString() + " minuti";
            }
            return val;
        }

        public static decimal CalcolaImporto(decimal valore, int iva_perc)
        {
            // The 100m literal keeps the division decimal, since an int 22/100 would be 0. For
            // example, 100 at 22% gives 122, and CalcolaImponibile turns 122 back into 100.
            return valore + valore * (iva_perc / 100m);
        }

        public static decimal CalcolaImponibile(decimal valore, int iva_perc)
        {
            return valore / (1 + (iva_perc / 100m));
        }


    }
}
