// Stand-in for Syncfusion's SfPicker and PickerMode (assembly Syncfusion.SfPicker.XForms), written from this app's callers.
// A picker that keeps its items, its selected item (two-way) and its dialog's look; opening is IsOpen, and it raises
// Closed when IsOpen goes from true to false.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    /// <summary>
    /// Only Dialog is defined here, and SfPicker defaults to it, whereas Syncfusion's PickerMode
    /// also has Default, which is the real picker's default.
    /// </summary>
    public enum PickerMode
    {
        Dialog
    }

    public class SfPicker : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SfPicker), null);

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem), typeof(object), typeof(SfPicker), null, BindingMode.TwoWay);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(SfPicker), null);

        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(
            nameof(IsOpen), typeof(bool), typeof(SfPicker), false, BindingMode.TwoWay, propertyChanged: OnIsOpenChanged);

        public static readonly BindableProperty PickerModeProperty = BindableProperty.Create(
            nameof(PickerMode), typeof(PickerMode), typeof(SfPicker), PickerMode.Dialog);

        public static readonly BindableProperty HeaderTextProperty = BindableProperty.Create(
            nameof(HeaderText), typeof(string), typeof(SfPicker), null);

        public static readonly BindableProperty HeaderTextColorProperty = BindableProperty.Create(
            nameof(HeaderTextColor), typeof(Color), typeof(SfPicker), Color.Default);

        public static readonly BindableProperty HeaderBackgroundColorProperty = BindableProperty.Create(
            nameof(HeaderBackgroundColor), typeof(Color), typeof(SfPicker), Color.Default);

        public static readonly BindableProperty HeaderFontFamilyProperty = BindableProperty.Create(
            nameof(HeaderFontFamily), typeof(string), typeof(SfPicker), null);

        public static readonly BindableProperty OKButtonTextColorProperty = BindableProperty.Create(
            nameof(OKButtonTextColor), typeof(Color), typeof(SfPicker), Color.Default);

        public static readonly BindableProperty CancelButtonTextColorProperty = BindableProperty.Create(
            nameof(CancelButtonTextColor), typeof(Color), typeof(SfPicker), Color.Default);

        public static readonly BindableProperty SelectedItemTextColorProperty = BindableProperty.Create(
            nameof(SelectedItemTextColor), typeof(Color), typeof(SfPicker), Color.Default);

        public static readonly BindableProperty UnSelectedItemTextColorProperty = BindableProperty.Create(
            nameof(UnSelectedItemTextColor), typeof(Color), typeof(SfPicker), Color.Default);

        public static readonly BindableProperty ItemHeightProperty = BindableProperty.Create(
            nameof(ItemHeight), typeof(double), typeof(SfPicker), 50d);

        public static readonly BindableProperty PickerHeightProperty = BindableProperty.Create(
            nameof(PickerHeight), typeof(double), typeof(SfPicker), 400d);

        public static readonly BindableProperty PickerWidthProperty = BindableProperty.Create(
            nameof(PickerWidth), typeof(double), typeof(SfPicker), 300d);

        public static readonly BindableProperty ShowFooterProperty = BindableProperty.Create(
            nameof(ShowFooter), typeof(bool), typeof(SfPicker), false);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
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

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public PickerMode PickerMode
        {
            get => (PickerMode)GetValue(PickerModeProperty);
            set => SetValue(PickerModeProperty, value);
        }

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        public Color HeaderTextColor
        {
            get => (Color)GetValue(HeaderTextColorProperty);
            set => SetValue(HeaderTextColorProperty, value);
        }

        public Color HeaderBackgroundColor
        {
            get => (Color)GetValue(HeaderBackgroundColorProperty);
            set => SetValue(HeaderBackgroundColorProperty, value);
        }

        public string HeaderFontFamily
        {
            get => (string)GetValue(HeaderFontFamilyProperty);
            set => SetValue(HeaderFontFamilyProperty, value);
        }

        public Color OKButtonTextColor
        {
            get => (Color)GetValue(OKButtonTextColorProperty);
            set => SetValue(OKButtonTextColorProperty, value);
        }

        public Color CancelButtonTextColor
        {
            get => (Color)GetValue(CancelButtonTextColorProperty);
            set => SetValue(CancelButtonTextColorProperty, value);
        }

        public Color SelectedItemTextColor
        {
            get => (Color)GetValue(SelectedItemTextColorProperty);
            set => SetValue(SelectedItemTextColorProperty, value);
        }

        public Color UnSelectedItemTextColor
        {
            get => (Color)GetValue(UnSelectedItemTextColorProperty);
            set => SetValue(UnSelectedItemTextColorProperty, value);
        }

        public double ItemHeight
        {
            get => (double)GetValue(ItemHeightProperty);
            set => SetValue(ItemHeightProperty, value);
        }

        public double PickerHeight
        {
            get => (double)GetValue(PickerHeightProperty);
            set => SetValue(PickerHeightProperty, value);
        }

        public double PickerWidth
        {
            get => (double)GetValue(PickerWidthProperty);
            set => SetValue(PickerWidthProperty, value);
        }

        public bool ShowFooter
        {
            get => (bool)GetValue(ShowFooterProperty);
            set => SetValue(ShowFooterProperty, value);
        }

        public event EventHandler Closed;

        /// <summary>The user picks an item in the open dialog and confirms: sets SelectedItem (which must be one of
        /// ItemsSource) and closes the dialog, which raises Closed.</summary>
        public void RaiseClosed(object selectedItem)
        {
            EnsureOpen();
            if (ItemsSource == null || !ItemsSource.Cast<object>().Contains(selectedItem))
                throw new ArgumentException("The picked item is not in the picker's ItemsSource.", nameof(selectedItem));
            SelectedItem = selectedItem;
            IsOpen = false;
        }

        /// <summary>The user dismisses the open dialog without picking: closes it, which raises Closed.</summary>
        public void RaiseClosed()
        {
            EnsureOpen();
            IsOpen = false;
        }

        private void EnsureOpen()
        {
            if (!IsOpen)
                throw new InvalidOperationException("The picker is not open.");
        }

        private static void OnIsOpenChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var picker = (SfPicker)bindable;
            if ((bool)oldValue && !(bool)newValue)
                picker.Closed?.Invoke(picker, EventArgs.Empty);
        }
    }
}
