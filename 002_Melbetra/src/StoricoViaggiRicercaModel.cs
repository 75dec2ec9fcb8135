/*
 * Search filter for trip history: a date range, text filters on client, start, destination,
 * passenger and CDC, and optional driver, company and vehicle ids.
 */
using System;

namespace Melbetra
{
    public class StoricoViaggiRicercaModel
    {
        /* StoricoViaggiRicercaModel values */
        public DateTime Inizio { get; set; }
        public DateTime Fine { get; set; }
        public string Cliente { get; set; }
        public string Partenza { get; set; } 
        public string Destinazione { get; set; }
        public string Passeggero { get; set; }
        public string CDC { get; set; }
        public int? Autista { get; set; }
        public int? Azienda { get; set; }
        public int? Mezzo { get; set; }
    }
}
