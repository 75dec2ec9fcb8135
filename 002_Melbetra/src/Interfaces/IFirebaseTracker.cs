/*
 * Contract for sending a named event and a payment-type event.
 */
namespace Melbetra.Interfaces
{
    public interface IFirebaseTracker
    {
        void SendEvent(string evento);

        void SendPaymentEvent(string paymentType);
    }
}
