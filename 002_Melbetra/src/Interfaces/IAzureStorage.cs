/*
 * Async upload from a Stream with an optional mimeType, returning a string, plus an async
 * existence check and a synchronous GetPhoto.
 */
using System.IO;
using System.Threading.Tasks;

namespace Melbetra.Interfaces
{
    public interface IAzureStorage
    {
        Task<string> UploadFile(Stream image, string name, string mimeType = null);
        Task<bool> CheckPhotoExists(string name);
        string GetPhoto(string name);
    }
}
