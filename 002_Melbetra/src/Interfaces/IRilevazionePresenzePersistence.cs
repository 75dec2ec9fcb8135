/*
 * Stores a RilevamentiPresenzeModel; none of the three calls takes a key, so they all address one
 * stored record.
 */
namespace Melbetra.Interfaces
{
    public interface IRilevazionePresenzePersistence
    {
        RilevamentiPresenzeModel GetStoredRilevazione();
        bool InsertRilevazione(RilevamentiPresenzeModel rilevazione);
        bool DeleteRilevazione();
    }
}
