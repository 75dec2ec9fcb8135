namespace Melbetra.Models
{
    /// <summary>
    /// Envelope of the registration API and of a few other calls. payload is read through its
    /// ToString: JSON of the real result, or a scalar such as "true".
    /// </summary>
    public class RegistrationResponse
    {
        public bool success { get; set; }
        public string message { get; set; }
        public object payload { get; set; }
    }

    /// <summary>
    /// Envelope of the trips API; payload is read through its ToString.
    /// </summary>
    public class ViaggiResponse
    {
        public bool success { get; set; }
        public string message { get; set; }
        public object payload { get; set; }
    }

    /// <summary>
    /// Envelope of the payment and customer APIs; payload is read through its ToString, for
    /// example "true" for CheckDirect or the JSON list of customers.
    /// </summary>
    public class PaymentResponse
    {
        public bool success { get; set; }
        public string message { get; set; }
        public object payload { get; set; }
    }

    /// <summary>
    /// Envelope of the passengers API. Unlike the other envelopes, payload is a string: the JSON
    /// list of passengers, or empty.
    /// </summary>
    public class PasseggeriResponse
    {
        public bool success { get; set; }
        public string message { get; set; }
        public string payload { get; set; }
    }

    /// <summary>
    /// payload is the JSON of a CreditModel, not the amount itself.
    /// </summary>
    public class CreditResponse
    {
        public bool success { get; set; }
        public string message { get; set; }
        public object payload { get; set; }
    }

    /// <summary>
    /// payload is the JSON of a VoucherModel. On failure message holds a catalog key such as
    /// "Error_voucher_not_found".
    /// </summary>
    public class VoucherResponse
    {
        public bool success { get; set; }
        public string message { get; set; }
        public object payload { get; set; }
    }

    /// <summary>
    /// Envelope of the drivers, vehicles and loyalty-code calls; payload is read through its
    /// ToString.
    /// </summary>
    public class BaseWSResponse
    {
        public bool success { get; set; }
        public string message { get; set; }
        public object payload { get; set; }
    }
}
