/*
 * Collaborators split into Aziende and Padroncini, each a list of loosely typed key-value rows.
 */
using System.Collections.Generic;

namespace Melbetra
{
    public class CollaboratoriModel
    {
        public List<Dictionary<string, object>> Aziende { get; set; }
        public List<Dictionary<string, object>> Padroncini { get; set; }
    }
}
