/*
 * Insert-or-update request for a trip: field values by name, a role, and the previous and new
 * driver ids.
 */
using System;
using System.Collections.Generic;

namespace Melbetra
{
    public class InsUpdViaggioModel
    {
        public Dictionary<string, Object> Values { get; set; }
        public string Role { get; set; }
        public int OldSelectedAutistaID { get; set; }
        public int NewSelectedAutistaID { get; set; }
    }
}
