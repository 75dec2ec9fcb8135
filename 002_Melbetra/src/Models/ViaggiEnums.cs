namespace Melbetra.Models
{
    /// <summary>
    /// Sharing state of a trip (ViaggiModel.StatoCondiviso). A new booking starts at Nessuno; a
    /// trip sent to a partner company is Inviato, which the receiving company sees as "Da
    /// Accettare". The code uses no other value.
    /// </summary>
    public enum StatoConDiviso
    {
        Nessuno = 0,
        Inviato = 2
    }

    /// <summary>
    /// Trip type (ViaggiModel.TD), with the same numbers as BookingMode.
    /// </summary>
    public enum ViaggiTipologia
    {
        Disposizione = 2,
        Tour = 3,
        CarPooling = 5,
        Transfer = 57,
        CarRental = 58
    }
}
