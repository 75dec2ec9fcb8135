/*
 * Payloads for handing trips to collaborators: assignment of a driver and vehicle category, notice
 * of a driver assignment, collaborator search filters and trip sharing. The search filters are
 * held as lists, while in CondividiViaggioModel the same kinds of filters travel as single
 * strings.
 */
using System.Collections.Generic;
namespace Melbetra
{
    public class AssegnaCollaboraModel
    {
        public int IDViaggio { get; set; }
        public int IDAzienda { get; set; }
        public int IDAutista { get; set; }
        public string CatMezzo { get; set; }
    }

    public class NotificaAssegnazioneViaggioModel
    {
        public int IDViaggio { get; set; }
        public int IDAutista { get; set; }
        public int IDMezzo { get; set; }
    }

    public class GetCollaboratoriModel
    {
        public int IDViaggio { get; set; }
        public List<string> Categorie { get; set; }
        public List<int> Voti { get; set; }
        public List<string> Lingue { get; set; }
        /// <summary>
        /// IDMezzo is a string here, unlike the int IDMezzo in NotificaAssegnazioneViaggioModel.
        /// </summary>
        public string IDMezzo { get; set; }
        public List<string> Province { get; set; }
        public bool Diretto { get; set; }
    }

    public class CondividiViaggioModel
    {
        public int IDViaggio { get; set; }
        public int IDAzienda { get; set; }
        public string Categorie { get; set; }
        public string Voti { get; set; }
        public string Lingue { get; set; }
        public string IDMezzo { get; set; }
        public string CollInterniScelti { get; set; }
        public string AziendeScelte { get; set; }
    }
}
