/*
 * Derives a trip's status from its flags by a fixed precedence: concluded, in progress, confirmed
 * by the driver, notified, assigned (a nonzero driver id and a vehicle set), booked, and otherwise
 * inserted. The admin variant applies the same order and then overrides the result with
 * DaAccettare when StatoCondiviso is 2 and the trip has been received.
 */
using Xamarin.Forms;

namespace Melbetra
{
    public static class ViaggiStatusHelper
    {
        public static ViaggiStatus GetStatusViaggio(ViaggiModel viaggio)
        {
            // The first true flag wins, so a trip that is both Concluso and InCorso is Terminato.
            if (viaggio.Concluso)
            {
                return ViaggiStatus.Terminato;
            }

            if (viaggio.InCorso)
            {
                return ViaggiStatus.InCorso;
            }
            if (viaggio.ViaggioConfermatoAutista)
            {
                return ViaggiStatus.Confermato;
            }
            if (viaggio.notifica)
            {
                return ViaggiStatus.Notificato;
            }
            // Needs both a nonzero driver and a non-empty vehicle. A driver without a vehicle
            // falls through to Prenotato or Inserito.
            if ((viaggio.ID_Autista != null && viaggio.ID_Autista != 0) && !(string.IsNullOrEmpty(viaggio.Mezzo)))
            {
                return ViaggiStatus.Assegnato;
            }
            if (viaggio.Prenotato)
            {
                return ViaggiStatus.Prenotato;
            }
            return ViaggiStatus.Inserito;
        }

        public static ViaggiStatus GetStatusViaggioAdmin(ViaggiModel viaggio)
        {
            ViaggiStatus viaggiStatus = ViaggiStatus.Inserito;
            if (viaggio.Concluso)
            {
                viaggiStatus = ViaggiStatus.Terminato;
            }
            else if (viaggio.InCorso)
            {
                viaggiStatus = ViaggiStatus.InCorso;
            }
            else if (viaggio.ViaggioConfermatoAutista)
            {
                viaggiStatus = ViaggiStatus.Confermato;
            }
            else if (viaggio.notifica)
            {
                viaggiStatus = ViaggiStatus.Notificato;
            }
            else if (viaggio.ID_Autista != null && viaggio.ID_Autista != 0 && !(string.IsNullOrEmpty(viaggio.Mezzo)))
            {
                viaggiStatus = ViaggiStatus.Assegnato;
            }
            else if (viaggio.Prenotato)
            {
                viaggiStatus = ViaggiStatus.Prenotato;
            }

            // Applied after the chain, so it overrides any status, even Terminato: a concluded
            // trip with StatoCondiviso 2 and Ricevuto true reads DaAccettare.
            if (viaggio.StatoCondiviso == 2 && viaggio.Ricevuto)
            {
                viaggiStatus = ViaggiStatus.DaAccettare;
            }

            return viaggiStatus;
        }
    }
}
