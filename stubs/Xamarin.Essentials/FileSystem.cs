// Device stand-in for Xamarin.Essentials' FileSystem, written from this app's callers:
// CacheDirectory (UserCommandService) and OpenAppPackageFileAsync("countries.json") (LoginPage,
// DatiFatturazione and ListaPasseggeri view-models). The app-data folder is PHONE_APPDATA, read at
// each use, or "PhoneStandIn" under the user's local application data.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>The cache folder: "cache" under the app-data folder, created when missing.</summary>
        public static string CacheDirectory => Folder(Path.Combine(AppDataFolder, "cache"));

        /// <summary>Opens a file the app ships: Assets/&lt;filename&gt; under the program's folder.</summary>
        public static Task<Stream> OpenAppPackageFileAsync(string filename)
        {
            if (filename == null)
                throw new ArgumentNullException(nameof(filename));

            var path = Path.Combine(AppContext.BaseDirectory, "Assets", filename);
            if (!File.Exists(path))
                throw new FileNotFoundException("The app package has no file named " + filename + ".", path);

            return Task.FromResult<Stream>(File.OpenRead(path));
        }

        /// <summary>The app's private folder, where the stand-in also keeps its preferences.</summary>
        internal static string AppDataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("PHONE_APPDATA");
                if (string.IsNullOrWhiteSpace(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PhoneStandIn");
                return Folder(folder);
            }
        }

        static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
