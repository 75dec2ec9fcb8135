/*
 * Async contract: starting a day returns a RilevamentiPresenzeModel, ending one takes
 * idRilevazione, dataInizio and notes, and InsertRilevamento posts one GeolocationItem.
 */
using Melbetra.Models;
using System;
using System.Threading.Tasks;

namespace Melbetra.Interfaces
{
    public interface IMelbetraRilevazionePresenzeAPI
    {
        void UpdateBaseUrlClient();
        Task<RilevamentiPresenzeModel> InsertRilevazioneInizioGiornata(int idAutista);
        Task<bool> InsertRilevazioneFineGiornata(int idAutista, int idRilevazione, DateTime dataInizio, string note);
        Task<bool> InsertRilevamento(GeolocationItem rilevamento, int idAzienda);
    }
}
