// Stand-in for Syncfusion's SfCalendar (assembly Syncfusion.SfCalendar.XForms), written from this app's callers.
// A month calendar that keeps its selected date (two-way, empty until a date is picked), its earliest date, its
// culture and its display options; its MonthViewSettings is parented to it, so {DynamicResource} values reach them.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    public class SfCalendar : View
    {
        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(
            nameof(SelectedDate), typeof(DateTime?), typeof(SfCalendar), null, BindingMode.TwoWay);

        public static readonly BindableProperty MinDateProperty = BindableProperty.Create(
            nameof(MinDate), typeof(DateTime), typeof(SfCalendar), DateTime.MinValue);

        public static readonly BindableProperty EnableDatesInPastProperty = BindableProperty.Create(
            nameof(EnableDatesInPast), typeof(bool), typeof(SfCalendar), true);

        public static readonly BindableProperty LocaleProperty = BindableProperty.Create(
            nameof(Locale), typeof(CultureInfo), typeof(SfCalendar), null);

        public static readonly BindableProperty ShowLeadingAndTrailingDaysProperty = BindableProperty.Create(
            nameof(ShowLeadingAndTrailingDays), typeof(bool), typeof(SfCalendar), true);

        public static readonly BindableProperty MonthViewSettingsProperty = BindableProperty.Create(
            nameof(MonthViewSettings), typeof(MonthViewSettings), typeof(SfCalendar), null,
            propertyChanged: OnMonthViewSettingsChanged);

        public DateTime? SelectedDate
        {
            get => (DateTime?)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }

        public DateTime MinDate
        {
            get => (DateTime)GetValue(MinDateProperty);
            set => SetValue(MinDateProperty, value);
        }

        public bool EnableDatesInPast
        {
            get => (bool)GetValue(EnableDatesInPastProperty);
            set => SetValue(EnableDatesInPastProperty, value);
        }

        public CultureInfo Locale
        {
            get => (CultureInfo)GetValue(LocaleProperty);
            set => SetValue(LocaleProperty, value);
        }

        public bool ShowLeadingAndTrailingDays
        {
            get => (bool)GetValue(ShowLeadingAndTrailingDaysProperty);
            set => SetValue(ShowLeadingAndTrailingDaysProperty, value);
        }

        public MonthViewSettings MonthViewSettings
        {
            get => (MonthViewSettings)GetValue(MonthViewSettingsProperty);
            set => SetValue(MonthViewSettingsProperty, value);
        }

        private static void OnMonthViewSettingsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (oldValue is MonthViewSettings oldSettings && oldSettings.Parent == bindable)
                oldSettings.Parent = null;
            if (newValue is MonthViewSettings newSettings)
                newSettings.Parent = (SfCalendar)bindable;
        }
    }
}
