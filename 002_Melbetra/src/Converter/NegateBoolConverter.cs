using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melbetra.Converter
{
    /// <summary>Turns true into false and false into true, both ways.</summary>
    public class NegateBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool flag && flag);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Convert(value, targetType, parameter, culture);
    }
}
