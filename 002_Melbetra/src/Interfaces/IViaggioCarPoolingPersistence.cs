/*
 * Holds one CarPooling_Viaggio from RalneTra.Models, not a ViaggiModel; no call takes a key.
 */
using RalneTra.Models;

namespace Melbetra.Interfaces
{
    public interface IViaggioCarPoolingPersistence
    {
        CarPooling_Viaggio GetStoredViaggio();
        bool SaveViaggio(CarPooling_Viaggio viaggi);
        bool DeleteStoredViaggio();
    }
}
