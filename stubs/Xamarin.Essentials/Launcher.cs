// Device stand-in for Xamarin.Essentials' Launcher, OpenFileRequest and ReadOnlyFile, written from
// this app's caller (UserCommandService: Launcher.OpenAsync(new OpenFileRequest { File = new
// ReadOnlyFile(path) })). Opening the file in its viewer is recorded in DeviceLog and printed.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>Hands an existing file to the device's viewer.</summary>
        public static Task OpenAsync(OpenFileRequest request)
        {
            if (request?.File == null)
                throw new ArgumentNullException(nameof(request), "The request names no file.");

            var path = Path.GetFullPath(request.File.FullPath);
            if (!File.Exists(path))
                throw new FileNotFoundException("There is no file to open.", path);

            DeviceLog.Record(new DeviceLogEntry("Launcher.OpenFile", path));
            return Task.CompletedTask;
        }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
        }

        internal string FullPath { get; }
    }
}
