/*
 * The values are explicit and not sequential: (BookingMode)57 is Transfer, and -1 is NotDefined.
 */
namespace Melbetra.Interfaces
{
    public enum BookingMode
    {
        NotDefined = -1,
        Transfer = 57,
        Disposizione = 2,
        Tour = 3,
        CarRental = 58,
        CarPooling = 5
    }
}
