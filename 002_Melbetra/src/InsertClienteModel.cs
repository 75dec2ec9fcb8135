/*
 * Request to insert a client: field values by name, a password, an enabled flag, and whether it is
 * a slave of the given master.
 */
using System.Collections.Generic;

namespace Melbetra
{
    public class InsertClienteModel
    {
        public Dictionary<string, object> Values { get; set; }
        public string Password { get; set; }
        public bool Abilitato { get; set; }
        public bool IsSlave { get; set; }
        public int IDMaster { get; set; }
    }
}
