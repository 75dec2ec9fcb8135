/*
 * Stores and locates files as block blobs in the "appdata" container of an Azure Storage account.
 * Each method parses the same connection string and builds its own client, container and blob
 * reference on every call, so the methods share no state beyond the two static strings. UploadFile
 * writes a stream and returns the blob's URL, and CheckPhotoExists asks the service whether a name
 * is present. GetPhoto only builds the URL locally, without contacting the service.
 */
using Melbetra.Interfaces;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Melbetra.Services
{
    public class AzureStorageService : IAzureStorage
    {
        public AzureStorageService()
        {
        }

        /// <summary>
        /// The environment variable MELBETRA_STORAGE, when set, gives another storage account (e.g. a
        /// local storage emulator); unset, the app's own account is used.
        /// </summary>
        private static readonly string StorageContainerCS = System.Environment.GetEnvironmentVariable("MELBETRA_STORAGE") ?? "DefaultEndpointsProtocol=https;AccountName=melbetraapp;AccountKey=<storage-account-key>;EndpointSuffix=core.windows.net";

        private static readonly string StorageContainerName = "appdata";

        /// <summary>
        /// The container is only referenced, never created, so it must already exist for the upload
        /// to succeed. A blob with the same name is replaced by the new content.
        /// </summary>
        public async Task<string> UploadFile(Stream image, string name, string mimeType = null)
        {
            CloudStorageAccount storageAccount = CloudStorageAccount.Parse(StorageContainerCS);

            CloudBlobClient blobClient = storageAccount.CreateCloudBlobClient();

            CloudBlobContainer blobContainer = blobClient.GetContainerReference(StorageContainerName);
            CloudBlockBlob blockBlob = blobContainer.GetBlockBlobReference(name);

            // The content type is set only when a non-blank type is given, so null, "" or "  "
            // leave it at the service's default.
            if (!string.IsNullOrWhiteSpace(mimeType))
            {
                blockBlob.Properties.ContentType = mimeType;
            }

            await blockBlob.UploadFromStreamAsync(image);

            // The query suffix is the current DateTime.Now tick count, so two calls for the same
            // blob a moment apart return different URLs. Any cache keyed on the full URL then
            // treats each result as a new resource.
            return string.Format("{0}?time={1}", blockBlob.Uri.OriginalString, DateTime.Now.Ticks);
        }

        public async Task<bool> CheckPhotoExists(string name)
        {
            CloudStorageAccount storageAccount = CloudStorageAccount.Parse(StorageContainerCS);

            CloudBlobClient blobClient = storageAccount.CreateCloudBlobClient();

            CloudBlobContainer blobContainer = blobClient.GetContainerReference(StorageContainerName);
            CloudBlockBlob blockBlob = blobContainer.GetBlockBlobReference(name);

            // ExistsAsync makes a request to the storage service, so this method needs network
            // access, unlike GetPhoto.
            var exists = await blockBlob.ExistsAsync();

            return exists;
        }
        public string GetPhoto(string name)
        {
            CloudStorageAccount storageAccount = CloudStorageAccount.Parse(StorageContainerCS);

            CloudBlobClient blobClient = storageAccount.CreateCloudBlobClient();

            CloudBlobContainer blobContainer = blobClient.GetContainerReference(StorageContainerName);
            CloudBlockBlob blockBlob = blobContainer.GetBlockBlobReference(name);

            // The URL is built whether or not the blob exists, so a missing name still yields a
            // URL; call CheckPhotoExists first when existence matters.
            return string.Format("{0}?time={1}", blockBlob.Uri.OriginalString, DateTime.Now.Ticks);
        }
    }
}
