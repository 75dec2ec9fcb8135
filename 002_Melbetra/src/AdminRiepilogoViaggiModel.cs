/*
 * Query parameters for trip summaries, one by month, year and company and one by date and company.
 */
using System;

namespace Melbetra
{
    public class GetRiepilogoViaggiNCModel
    {
        public short Mese { get; set; }
        public int Anno { get; set; }
        public int IDAzienda { get; set; }
    }

    public class GetViaggiPerGiornoModel
    {
        public DateTime dt { get; set; }
        public int IDAzienda { get; set; }
    }
}
