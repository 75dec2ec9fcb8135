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
            "set <Property> <value> | tap <Command|List[i].Command> [argument|List[i]] | type <field> <text> | pick <list> <index> | touch <handler> | " +
            "answer <text> | photo <file> | scan <code> | back | show | " +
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
                    case "type" when words.Length == 3:
                        phone.Run(() => Type(words[1], words[2]));
                        break;
                    case "pick" when words.Length == 3:
                        phone.Run(() => Pick(words[1], int.Parse(words[2], CultureInfo.InvariantCulture)));
                        break;
                    case "touch" when words.Length == 2:
                        phone.Run(() => (Touchable(phone.ShownPage).FirstOrDefault(t => t.Handler == words[1]).Raise
                            ?? throw new InvalidOperationException($"no handler {words[1]}"))());
                        break;
                    case "answer" when words.Length >= 2:
                        Acr.UserDialogs.DialogAnswers.Answer(line.Trim().Substring(words[0].Length).Trim());
                        break;
                    case "photo" when words.Length >= 2:
                        Plugin.Media.MediaAnswers.Enqueue(line.Trim().Substring(words[0].Length).Trim());
                        break;
                    case "scan" when words.Length >= 2:
                        ZXing.Mobile.ScanAnswers.Enqueue(line.Trim().Substring(words[0].Length).Trim());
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
            var command = Path(viewModel, name) as ICommand ?? throw new InvalidOperationException($"no command {name}");
            // An argument List[i] is that item of the view-model's list, as a tapped row hands its item on.
            object parameter = argument != null && argument.EndsWith("]") ? Path(viewModel, argument) : argument;
            if (!command.CanExecute(parameter))
            {
                throw new InvalidOperationException($"{name} cannot run now");
            }
            command.Execute(parameter);
        }

        /// <summary>A value of the view-model by name, or by a path through an item of a list (Features[1].Command), as a
        /// tap on a row's own control runs that item's command.</summary>
        private static object Path(object value, string path)
        {
            foreach (string part in path.Split('.'))
            {
                string[] name = part.TrimEnd(']').Split('[');
                value = value?.GetType().GetProperty(name[0])?.GetValue(value);
                if (name.Length == 2)
                {
                    value = Items(value).ElementAtOrDefault(int.Parse(name[1], CultureInfo.InvariantCulture));
                }
            }
            return value;
        }

        /// <summary>Types into the field with that name in the shown page: it takes the focus, gets the text and leaves the focus.</summary>
        private void Type(string fieldName, string text)
        {
            var field = phone.ShownPage.FindByName(fieldName) as InputView ?? throw new InvalidOperationException($"no field {fieldName}");
            field.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            field.Text = text;
            field.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        /// <summary>Taps the item at that index of the list with that name in the shown page, of the list (shown ones
        /// first) that shows the view-model's property of that name, or, for a list with no name, of the first list of
        /// that type (e.g. ListView).</summary>
        private void Pick(string listName, int index)
        {
            Page page = phone.ShownPage;
            IEnumerable<Element> elements = page.Descendants();
            object shown = page.BindingContext?.GetType().GetProperty(listName)?.GetValue(page.BindingContext);
            object list = page.FindByName(listName) ?? elements.FirstOrDefault(e => e.StyleId == listName || e.GetType().Name == listName)
                ?? elements.Where(e => shown != null && Source(e) == shown).OrderBy(e => !IsShown(e)).FirstOrDefault() ?? throw new InvalidOperationException($"no list {listName}");
            switch (list)
            {
                case ListView listView:
                    if (!TapCell(listView, Items(listView.ItemsSource).ElementAt(index)))
                    {
                        listView.NotifyRowTapped(index, null);
                    }
                    break;
                case Picker picker:
                    picker.SelectedIndex = index;
                    break;
                default:
                    // An auto-complete or a combo box takes the tapped item; an SfPicker's dialog closes on it.
                    object item = Items(Source(list)).ElementAt(index);
                    (list.GetType().GetMethod("RaiseItemTapped") ?? list.GetType().GetMethod("RaiseSelectionChanged")
                        ?? list.GetType().GetMethod("RaiseClosed", new[] { typeof(object) }))?.Invoke(list, new[] { item });
                    break;
            }
        }

        /// <summary>The page's own handlers of a tap or of a field taking or leaving the focus (its code-behind's methods),
        /// each with what raises it as a finger does: a tap on the view, or the focus given and taken back.</summary>
        public static IEnumerable<(string Handler, Action Raise)> Touchable(Page page)
        {
            FieldInfo tapped = typeof(TapGestureRecognizer).GetField("Tapped", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo[] focus = { typeof(VisualElement).GetField("Focused", BindingFlags.Instance | BindingFlags.NonPublic),
                typeof(VisualElement).GetField("Unfocused", BindingFlags.Instance | BindingFlags.NonPublic) };
            var focusKey = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey").GetValue(null);
            IEnumerable<Element> elements = page == null ? Enumerable.Empty<Element>() : page.Descendants();
            foreach (View view in elements.OfType<View>().Where(IsShown))
            {
                foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                {
                    foreach (Delegate handler in (tapped.GetValue(tap) as Delegate)?.GetInvocationList() ?? Array.Empty<Delegate>())
                    {
                        yield return (handler.Method.Name, () => tap.SendTapped(view));
                    }
                }
                foreach (Delegate handler in focus.SelectMany(f => (f.GetValue(view) as Delegate)?.GetInvocationList() ?? Array.Empty<Delegate>()))
                {
                    yield return (handler.Method.Name, () =>
                    {
                        view.SetValueFromRenderer(focusKey, true);
                        view.SetValueFromRenderer(focusKey, false);
                    });
                }
            }
        }

        /// <summary>A finger reaches only what is shown: the element and all that holds it visible.</summary>
        private static bool IsShown(Element element) => element == null || ((element as VisualElement)?.IsVisible != false && IsShown(element.Parent));

        /// <summary>The items a list shows: its ItemsSource, or the DataSource of a combo box or auto-complete.</summary>
        private static object Source(object list) =>
            (list.GetType().GetProperty("ItemsSource") ?? list.GetType().GetProperty("DataSource"))?.GetValue(list);

        /// <summary>A finger on a row whose cell holds a tap gesture: the gesture takes the tap, as on the phone.</summary>
        private static bool TapCell(ListView listView, object item)
        {
            DataTemplate template = listView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, listView) : listView.ItemTemplate;
            if (!(template?.CreateContent() is ViewCell cell))
            {
                return false;
            }
            cell.BindingContext = item;
            View view = cell.View;
            TapGestureRecognizer tap = view?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            tap?.SendTapped(view);
            return tap != null;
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
            string[] touchable = Touchable(page).Select(t => t.Handler).Distinct().ToArray();
            if (touchable.Length > 0)
            {
                text.AppendLine($"   touch: {string.Join(", ", touchable)}");
            }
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
