/*
 * Converts a bound trip status into a colour for one-way bindings. Convert sorts the status values
 * into four colour groups, and any value that is not a ViaggiStatus, including null, gets light
 * grey.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melbetra.Converter
{
    /// <summary>
    /// The colour of a trip's status mark: waiting states amber, states on the way blue, ended
    /// states green, cancelled states red, anything else grey.
    /// </summary>
    public class ViaggioStatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A string that names a status does not match this test, so it is shown grey as well.
            if (!(value is ViaggiStatus status))
            {
                return Color.LightGray;
            }
            switch (status)
            {
                case ViaggiStatus.Inserito:
                case ViaggiStatus.Prenotato:
                case ViaggiStatus.DaAccettare:
                    return Color.FromHex("F5A623");
                case ViaggiStatus.Assegnato:
                case ViaggiStatus.Notificato:
                case ViaggiStatus.Confermato:
                case ViaggiStatus.InCorso:
                    return Color.FromHex("4A90E2");
                case ViaggiStatus.Terminato:
                case ViaggiStatus.ProntoDaFatturare:
                case ViaggiStatus.Fatturato:
                case ViaggiStatus.InFattura:
                    return Color.FromHex("2EA44F");
                case ViaggiStatus.Eliminato:
                case ViaggiStatus.Annullato:
                    return Color.FromHex("D0021B");
                // Any status not listed above is shown grey, including a number cast to
                // ViaggiStatus that no member defines.
                default:
                    return Color.LightGray;
            }
        }

        /// <summary>
        /// Binding back throws, so this converter works only in one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
