// Phone stand-in (stubs/Phone): the servers the app talks to. Unless MELBETRA_SERVER already names a
// server, the back-end stand-in (stubs/Server) starts in this program on a free loopback port and
// MELBETRA_SERVER points the app at it. MELBETRA_STORAGE points the app's photo storage at the local
// storage emulator (Azurite, started apart) unless it is set already; the app's container is made
// there when the emulator answers, its files readable by their address as the app's storage is.
using System;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.RetryPolicies;

namespace Phone
{
    public static class Backend
    {
        public const string Emulator = "UseDevelopmentStorage=true";

        public static IDisposable Start()
        {
            Server.StandIn server = null;
            if (Environment.GetEnvironmentVariable("MELBETRA_SERVER") == null)
            {
                server = Server.StandIn.Start();
                Environment.SetEnvironmentVariable("MELBETRA_SERVER", server.BaseUrl);
            }
            if (Environment.GetEnvironmentVariable("MELBETRA_STORAGE") == null)
            {
                Environment.SetEnvironmentVariable("MELBETRA_STORAGE", Emulator);
            }
            CreateStorageContainer();
            return server;
        }

        /// <summary>Makes the app's photo container in the storage MELBETRA_STORAGE names, when that storage answers.</summary>
        public static void CreateStorageContainer()
        {
            try
            {
                CloudStorageAccount.Parse(Environment.GetEnvironmentVariable("MELBETRA_STORAGE")).CreateCloudBlobClient().GetContainerReference("appdata")
                    .CreateIfNotExistsAsync(BlobContainerPublicAccessType.Blob, new BlobRequestOptions { RetryPolicy = new NoRetry(), MaximumExecutionTime = TimeSpan.FromSeconds(5) }, null)
                    .GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Console.WriteLine($"[storage] not reachable, photos will fail: {e.GetBaseException().Message}");
            }
        }
    }
}
