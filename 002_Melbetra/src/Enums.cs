namespace Melbetra
{
    /// <summary>
    /// Explicit values starting at 1. Keep them stable if they are stored or sent.
    /// </summary>
    public enum NotificationPlatform
    {
        Wns = 1,
        Apns = 2,
        Mpns = 3,
        Gcm = 4,
        Adm = 5
    }

    public enum Events
    {
        SmsReceived                
    }

    /// <summary>
    /// Trip status codes. 10 is unused, so the values are not a contiguous range from 0 to 16.
    /// </summary>
    public enum ViaggiStatus
    {
        Eliminato = 0,  //eliminato      
        Inserito = 1,   //inserito       
        Prenotato = 2,  //Prenotato      
        Assegnato = 3,  //assegnato      
        Notificato = 4, //notificato     
        Confermato = 5, //confermato     
        InCorso = 6,    //In corsa       
        Terminato = 7,  //terminato      
        ProntoDaFatturare = 8,  // pronto da fatturare
        Fatturato = 9,  //fatturato      
        Trasferito = 11, //Trasferito    
        Ricevuto = 12,   //Ricevuto      
        Condiviso = 13,  //Condiviso     
        InFattura = 14,  //In fattura    
        Annullato = 15,   // Annullato    
        DaAccettare = 16  //In attesa di conferma
    }
}
