// Phone stand-in (stubs/Phone): a plain text stand-in for the phone's screen. It prints each page as
// it opens (the page, its title, its view-model's values and command names) and acts on typed lines;
// a file given by `media` is the next photo or video the user takes or picks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Input;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Phone
{
    public sealed class Screen
    {
        public const string Help =
            "set <Property> <value> | tap <Command> [argument] | pick <list> <index> | answer <text> | media <file> | back | show | " +
            "notify <redirect|marketplace|tripdetail|generic|none> [trip id] [url] | quit";

        private readonly Phone phone;

        public Screen(Phone phone)
        {
            this.phone = phone;
        }

        /// <summary>The page on top and its view-model, as text.</summary>
        public string Describe() => phone.Run(() => Describe(phone.ShownPage));

        /// <summary>Acts on one typed line; gives back false for quit.</summary>
        public bool Execute(string line)
        {
            string[] words = (line ?? "quit").Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            try
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "quit":
                        return false;
                    case "set" when words.Length == 3:
                        phone.Run(() => Set(ViewModel(), words[1], words[2]));
                        break;
                    case "tap" when words.Length >= 2:
                        phone.Run(() => Tap(ViewModel(), words[1], words.Length == 3 ? words[2] : null));
                        break;
                    case "pick" when words.Length == 3:
                        phone.Run(() => Pick(words[1], int.Parse(words[2], CultureInfo.InvariantCulture)));
                        break;
                    case "answer" when words.Length >= 2:
                        Acr.UserDialogs.DialogAnswers.Answer(line.Trim().Substring(words[0].Length).Trim());
                        break;
                    case "media" when words.Length >= 2:
                        Plugin.Media.MediaAnswers.Enqueue(line.Trim().Substring(words[0].Length).Trim());
                        break;
                    case "back":
                        phone.Back();
                        break;
                    case "show":
                        Console.WriteLine(Describe());
                        break;
                    case "notify" when words.Length >= 2:
                        string[] rest = words.Length == 3 ? words[2].Split(' ', 2) : Array.Empty<string>();
                        phone.Notify(words[1] == "none" ? null : words[1], rest.ElementAtOrDefault(0), rest.ElementAtOrDefault(1));
                        break;
                    default:
                        Console.WriteLine(Help);
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"[screen] {e.GetBaseException().Message}");
            }
            return true;
        }

        private object ViewModel() => phone.ShownPage?.BindingContext ?? throw new InvalidOperationException("no page is shown");

        private static void Set(object viewModel, string name, string text)
        {
            PropertyInfo property = viewModel.GetType().GetProperty(name) ?? throw new InvalidOperationException($"no property {name}");
            property.SetValue(viewModel, Convert(text, property.PropertyType));
        }

        private static void Tap(object viewModel, string name, string argument)
        {
            var command = viewModel.GetType().GetProperty(name)?.GetValue(viewModel) as ICommand ?? throw new InvalidOperationException($"no command {name}");
            if (!command.CanExecute(argument))
            {
                throw new InvalidOperationException($"{name} cannot run now");
            }
            command.Execute(argument);
        }

        /// <summary>Taps the item at that index of the list with that name in the shown page.</summary>
        private void Pick(string listName, int index)
        {
            Page page = phone.ShownPage;
            object list = page.FindByName(listName) ?? ((IElementController)page).Descendants().OfType<Element>()
                .FirstOrDefault(e => e.StyleId == listName) ?? throw new InvalidOperationException($"no list {listName}");
            switch (list)
            {
                case ListView listView:
                    listView.NotifyRowTapped(index, null);
                    break;
                default:
                    object item = Items(list.GetType().GetProperty("ItemsSource")?.GetValue(list)).ElementAt(index);
                    list.GetType().GetMethod("RaiseItemTapped")?.Invoke(list, new[] { item });
                    break;
            }
        }

        private static object Convert(string text, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (text == "null")
            {
                return null;
            }
            if (target == typeof(string))
            {
                return text;
            }
            if (target.IsEnum)
            {
                return Enum.Parse(target, text, true);
            }
            if (target == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            }
            if (target == typeof(TimeSpan))
            {
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            }
            if (target.IsPrimitive || target == typeof(decimal))
            {
                return System.Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
            }
            return JsonConvert.DeserializeObject(text, type);
        }

        private static IEnumerable<object> Items(object value) => (value as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();

        public static string Describe(Page page)
        {
            if (page == null)
            {
                return "(no page)";
            }
            var text = new StringBuilder();
            object viewModel = page.BindingContext;
            text.AppendLine($"== {page.GetType().Name}{(string.IsNullOrEmpty(page.Title) ? string.Empty : $" \"{page.Title}\"")}" +
                $"{(viewModel == null ? string.Empty : $" ({viewModel.GetType().Name})")}");
            if (viewModel == null)
            {
                return text.ToString();
            }
            var commands = new List<string>();
            foreach (PropertyInfo property in viewModel.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.DeclaringType.Assembly == viewModel.GetType().Assembly && p.DeclaringType.Name != "BaseViewModel")
                .OrderBy(p => p.Name))
            {
                object value;
                try
                {
                    value = property.GetValue(viewModel);
                }
                catch (Exception)
                {
                    continue;
                }
                if (typeof(ICommand).IsAssignableFrom(property.PropertyType))
                {
                    if (value != null)
                    {
                        commands.Add(property.Name);
                    }
                }
                else if (Show(value) is string shown)
                {
                    text.AppendLine($"   {property.Name} = {shown}");
                }
            }
            text.AppendLine($"   commands: {string.Join(", ", commands)}");
            return text.ToString().TrimEnd();
        }

        private static string Show(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string s:
                    return $"\"{s}\"";
                case bool _:
                case Enum _:
                    return value.ToString();
                case IFormattable formattable when value.GetType().IsPrimitive || value is decimal || value is DateTime || value is TimeSpan:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                case IEnumerable items when !(value is IDictionary):
                    List<object> list = items.Cast<object>().ToList();
                    return $"[{list.Count}] {string.Join(" | ", list.Take(8).Select(Summary))}{(list.Count > 8 ? " | ..." : string.Empty)}";
                default:
                    return value.GetType().Namespace?.StartsWith("Melbetra") == true ? Summary(value) : null;
            }
        }

        /// <summary>An item in one short line: its text and number values.</summary>
        private static string Summary(object item)
        {
            if (item == null || item is string || item.GetType().IsPrimitive || item is Enum)
            {
                return item?.ToString() ?? "null";
            }
            IEnumerable<string> values = item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && (p.PropertyType == typeof(string) || p.PropertyType.IsPrimitive || p.PropertyType == typeof(decimal)))
                .Select(p => (p.Name, Value: p.GetValue(item)))
                .Where(v => v.Value != null && !(v.Value is string s && s.Length == 0) && !(v.Value is bool b && !b))
                .Take(6)
                .Select(v => $"{v.Name}={v.Value}");
            return "{" + string.Join(", ", values) + "}";
        }
    }
}
