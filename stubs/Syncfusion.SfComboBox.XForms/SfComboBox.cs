// Stand-in for Syncfusion's SfComboBox and its SelectionChangedEventArgs (assembly Syncfusion.SfComboBox.XForms), written from this app's callers.
// A drop-down that keeps its items (DataSource), its text and selected item (both two-way) and its look; picking an
// item selects it, shows it as the text and raises SelectionChanged with it as Value.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class SfComboBox : View
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(
            nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox), null);

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay);

        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(SfComboBox), null, BindingMode.TwoWay);

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty TextSizeProperty = BindableProperty.Create(
            nameof(TextSize), typeof(double), typeof(SfComboBox), 14d);

        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(
            nameof(FontFamily), typeof(string), typeof(SfComboBox), null);

        public static readonly BindableProperty DropDownTextColorProperty = BindableProperty.Create(
            nameof(DropDownTextColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public double TextSize
        {
            get => (double)GetValue(TextSizeProperty);
            set => SetValue(TextSizeProperty, value);
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        public Color DropDownTextColor
        {
            get => (Color)GetValue(DropDownTextColorProperty);
            set => SetValue(DropDownTextColorProperty, value);
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>The user picks an item of DataSource in the drop-down: it becomes SelectedItem and Text, and
        /// SelectionChanged is raised with it as Value.</summary>
        public void RaiseSelectionChanged(object item)
        {
            if (DataSource == null || !DataSource.Cast<object>().Contains(item))
                throw new ArgumentException("The picked item is not in the combo box's DataSource.", nameof(item));
            SelectedItem = item;
            Text = item?.ToString();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(item));
        }
    }
}
