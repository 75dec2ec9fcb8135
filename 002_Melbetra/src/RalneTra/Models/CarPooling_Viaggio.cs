/*
 * Carries a trip and its list of stages, with a subclass that adds a command a Xamarin.Forms view
 * can bind to.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace RalneTra.Models
{
    public class CarPooling_Viaggio
    {
        public int Id { get; set; }
        public string Codice { get; set; }
        public string TipoMezzo { get; set; }
        public int IdAzienda { get; set; }
        public string Titolo { get; set; }
        public string Partenza { get; set; }
        public int NPasseggeriMax { get; set; }
        public DateTime DataOra { get; set; }
        public int LimiteEliminazione { get; set; }
        public int LimitePrenotazione { get; set; }
        public DateTime DataInserimento { get; set; }
        public DateTime DataModifica { get; set; }
        public string Autore { get; set; }
        /// <summary>
        /// Not initialized here, so it stays null until assigned, and callers must check before
        /// iterating.
        /// </summary>
        public List<CarPooling_Viaggio_Tratta> Tratte { get; set; }
    }


    public class CarPooling_Viaggio_Cel : CarPooling_Viaggio
    {
        /// <summary>
        /// Keeps the UI command out of the base class, so only this subclass depends on ICommand.
        /// </summary>
        public ICommand OpenWherePageCommand { get; set; }
    }


}
