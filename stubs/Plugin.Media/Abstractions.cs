// Stand-in for Plugin.Media.Abstractions (assembly Plugin.Media), written from this app's callers:
// MediaFile.Path and GetStream() (the upload code in the media view-models, IMelbetraAziendeAPI's
// UploadAziendaLogo parameter), StoreCameraMediaOptions { DefaultCamera, PhotoSize },
// StoreVideoOptions { DefaultCamera, PhotoSize }, PickMediaOptions { PhotoSize }, PhotoSize.Medium,
// CameraDevice.Rear and .Front.
using System.IO;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Medium
    }

    public enum CameraDevice
    {
        Rear,
        Front
    }

    public class StoreCameraMediaOptions
    {
        public CameraDevice DefaultCamera { get; set; }
        public PhotoSize PhotoSize { get; set; }
    }

    public class StoreVideoOptions : StoreCameraMediaOptions
    {
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    /// <summary>A photo or video file taken or picked.</summary>
    public sealed class MediaFile
    {
        internal MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>A new read stream over the file, from its start.</summary>
        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }
    }
}
