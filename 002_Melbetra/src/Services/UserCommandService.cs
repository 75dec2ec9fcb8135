/*
 * Copies a stream into a file under the app's cache directory, then asks the operating system to
 * open that file in a suitable app.
 */
using Melbetra.Helpers;
using Melbetra.Interfaces;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Melbetra.Services
{
    public class UserCommandService : IUserCommandService
    {
        public async Task SaveAndOpenFileAsync(Stream fileStream, string fileName)
        {
            // The SpecialFolder value is interpolated as the enum's name text, not resolved to a
            // folder path, so the directory is a fixed subfolder of the cache's temp folder. A
            // second file with the same name overwrites the first.
            if (!Directory.Exists($"{FileSystem.CacheDirectory}/temp/{System.Environment.SpecialFolder.Personal}"))
            {
                Directory.CreateDirectory($"{FileSystem.CacheDirectory}/temp/{System.Environment.SpecialFolder.Personal}");
            }
            var filepath = $"{FileSystem.CacheDirectory}/temp/{System.Environment.SpecialFolder.Personal}/{fileName}";

            // The whole stream is read into memory before it is written to disk.
            File.WriteAllBytes(filepath, StreamHelper.ReadFully(fileStream));
            await Launcher.OpenAsync(new OpenFileRequest
            {
                File = new ReadOnlyFile(filepath)
            });
        }
    }
}
