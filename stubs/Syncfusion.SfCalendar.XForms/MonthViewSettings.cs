// Stand-in for Syncfusion's MonthViewSettings (assembly Syncfusion.SfCalendar.XForms), written from this app's callers.
// The colours and fonts of a calendar's month view, kept in bindable properties.
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    public class MonthViewSettings : Element
    {
        public static readonly BindableProperty DateSelectionColorProperty = BindableProperty.Create(
            nameof(DateSelectionColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public static readonly BindableProperty TodayBorderColorProperty = BindableProperty.Create(
            nameof(TodayBorderColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public static readonly BindableProperty TodaySelectionBackgroundColorProperty = BindableProperty.Create(
            nameof(TodaySelectionBackgroundColor), typeof(Color), typeof(MonthViewSettings), Color.Default);

        public static readonly BindableProperty DayCellFontFamilyProperty = BindableProperty.Create(
            nameof(DayCellFontFamily), typeof(string), typeof(MonthViewSettings), null);

        public static readonly BindableProperty DayHeaderFontFamilyProperty = BindableProperty.Create(
            nameof(DayHeaderFontFamily), typeof(string), typeof(MonthViewSettings), null);

        public static readonly BindableProperty HeaderFontFamilyProperty = BindableProperty.Create(
            nameof(HeaderFontFamily), typeof(string), typeof(MonthViewSettings), null);

        public Color DateSelectionColor
        {
            get => (Color)GetValue(DateSelectionColorProperty);
            set => SetValue(DateSelectionColorProperty, value);
        }

        public Color TodayBorderColor
        {
            get => (Color)GetValue(TodayBorderColorProperty);
            set => SetValue(TodayBorderColorProperty, value);
        }

        public Color TodaySelectionBackgroundColor
        {
            get => (Color)GetValue(TodaySelectionBackgroundColorProperty);
            set => SetValue(TodaySelectionBackgroundColorProperty, value);
        }

        public string DayCellFontFamily
        {
            get => (string)GetValue(DayCellFontFamilyProperty);
            set => SetValue(DayCellFontFamilyProperty, value);
        }

        public string DayHeaderFontFamily
        {
            get => (string)GetValue(DayHeaderFontFamilyProperty);
            set => SetValue(DayHeaderFontFamilyProperty, value);
        }

        public string HeaderFontFamily
        {
            get => (string)GetValue(HeaderFontFamilyProperty);
            set => SetValue(HeaderFontFamilyProperty, value);
        }
    }
}
