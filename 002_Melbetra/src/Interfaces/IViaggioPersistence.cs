/*
 * Has the same get, save and delete shape as IViaggioCarPoolingPersistence, but for ViaggiModel.
 */
namespace Melbetra.Interfaces
{
    public interface IViaggioPersistence
    {
        ViaggiModel GetStoredViaggio();
        bool SaveViaggio(ViaggiModel viaggi);
        bool DeleteStoredViaggio();
    }
}
