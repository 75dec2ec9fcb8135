// Stand-in for Syncfusion's SfAutoComplete, its event args and AutoCompleteMode (assembly Syncfusion.SfAutoComplete.XForms), written from this app's callers.
// A text input with suggestions from DataSource: it keeps its text (two-way) and raises ValueChanged with the new
// text whenever Text changes; picking a suggestion makes it SelectedItem, puts its display text (DisplayMemberPath,
// or the item itself) in Text, and raises SelectionChanged with the item as Value. Typing text that no longer
// matches the selected item clears SelectedItem.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfAutoComplete.XForms
{
    /// <summary>
    /// Only SuggestAppend is defined here, whereas Syncfusion's AutoCompleteMode also has Suggest
    /// and Append.
    /// </summary>
    public enum AutoCompleteMode
    {
        SuggestAppend
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class SfAutoComplete : View
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(
            nameof(DataSource), typeof(IEnumerable), typeof(SfAutoComplete), null);

        public static readonly BindableProperty DisplayMemberPathProperty = BindableProperty.Create(
            nameof(DisplayMemberPath), typeof(string), typeof(SfAutoComplete), null);

        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(SfAutoComplete), null, BindingMode.TwoWay, propertyChanged: OnTextChanged);

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem), typeof(object), typeof(SfAutoComplete), null, BindingMode.TwoWay);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(SfAutoComplete), null);

        public static readonly BindableProperty AutoCompleteModeProperty = BindableProperty.Create(
            nameof(AutoCompleteMode), typeof(AutoCompleteMode), typeof(SfAutoComplete), AutoCompleteMode.SuggestAppend);

        public static readonly BindableProperty WatermarkProperty = BindableProperty.Create(
            nameof(Watermark), typeof(string), typeof(SfAutoComplete), null);

        public static readonly BindableProperty WatermarkColorProperty = BindableProperty.Create(
            nameof(WatermarkColor), typeof(Color), typeof(SfAutoComplete), Color.Default);

        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(
            nameof(FontFamily), typeof(string), typeof(SfAutoComplete), null);

        public static readonly BindableProperty NoResultsFoundTextProperty = BindableProperty.Create(
            nameof(NoResultsFoundText), typeof(string), typeof(SfAutoComplete), null);

        public static readonly BindableProperty NoResultsFoundFontFamilyProperty = BindableProperty.Create(
            nameof(NoResultsFoundFontFamily), typeof(string), typeof(SfAutoComplete), null);

        public static readonly BindableProperty NoResultsFoundTextColorProperty = BindableProperty.Create(
            nameof(NoResultsFoundTextColor), typeof(Color), typeof(SfAutoComplete), Color.Default);

        public static readonly BindableProperty DropDownItemHeightProperty = BindableProperty.Create(
            nameof(DropDownItemHeight), typeof(double), typeof(SfAutoComplete), 50d);

        public static readonly BindableProperty ShowBorderProperty = BindableProperty.Create(
            nameof(ShowBorder), typeof(bool), typeof(SfAutoComplete), true);

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public AutoCompleteMode AutoCompleteMode
        {
            get => (AutoCompleteMode)GetValue(AutoCompleteModeProperty);
            set => SetValue(AutoCompleteModeProperty, value);
        }

        public string Watermark
        {
            get => (string)GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }

        public Color WatermarkColor
        {
            get => (Color)GetValue(WatermarkColorProperty);
            set => SetValue(WatermarkColorProperty, value);
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        public string NoResultsFoundText
        {
            get => (string)GetValue(NoResultsFoundTextProperty);
            set => SetValue(NoResultsFoundTextProperty, value);
        }

        public string NoResultsFoundFontFamily
        {
            get => (string)GetValue(NoResultsFoundFontFamilyProperty);
            set => SetValue(NoResultsFoundFontFamilyProperty, value);
        }

        public Color NoResultsFoundTextColor
        {
            get => (Color)GetValue(NoResultsFoundTextColorProperty);
            set => SetValue(NoResultsFoundTextColorProperty, value);
        }

        public double DropDownItemHeight
        {
            get => (double)GetValue(DropDownItemHeightProperty);
            set => SetValue(DropDownItemHeightProperty, value);
        }

        public bool ShowBorder
        {
            get => (bool)GetValue(ShowBorderProperty);
            set => SetValue(ShowBorderProperty, value);
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        /// <summary>The user types: sets Text, which raises ValueChanged when the text changes.</summary>
        public void RaiseValueChanged(string text)
        {
            Text = text;
        }

        /// <summary>The user picks a suggestion, an item of DataSource: it becomes SelectedItem, its display text goes
        /// into Text (raising ValueChanged), and SelectionChanged is raised with the item as Value.</summary>
        public void RaiseSelectionChanged(object item)
        {
            if (DataSource == null || !DataSource.Cast<object>().Contains(item))
                throw new ArgumentException("The picked item is not in the auto-complete's DataSource.", nameof(item));
            SelectedItem = item;
            Text = DisplayText(item);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(item));
        }

        private string DisplayText(object item)
        {
            if (item == null)
                return null;
            if (string.IsNullOrEmpty(DisplayMemberPath))
                return item.ToString();
            var property = item.GetType().GetProperty(DisplayMemberPath);
            if (property == null)
                throw new InvalidOperationException($"{item.GetType().Name} has no property '{DisplayMemberPath}' to display.");
            return property.GetValue(item)?.ToString();
        }

        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var autoComplete = (SfAutoComplete)bindable;
            var text = (string)newValue;
            if (autoComplete.SelectedItem != null && autoComplete.DisplayText(autoComplete.SelectedItem) != text)
                autoComplete.SelectedItem = null;
            autoComplete.ValueChanged?.Invoke(autoComplete, new ValueChangedEventArgs(text));
        }
    }
}
