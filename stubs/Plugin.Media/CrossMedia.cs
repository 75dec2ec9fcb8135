// Stand-in for Plugin.Media's CrossMedia (assembly Plugin.Media), written from this app's callers:
// CrossMedia.Current.TakePhotoAsync(StoreCameraMediaOptions), PickPhotoAsync(PickMediaOptions),
// TakeVideoAsync(StoreVideoOptions) and PickVideoAsync() in the CaricamentoMediaAutista,
// CaricamentoMediaAdmin, ProfiloAzienda and Profilo view-models. Each take or pick returns the next
// file queued in MediaAnswers, or null (the user cancelled) when none is queued, and prints a
// [camera] line.
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public sealed class MediaImplementation
    {
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(MediaAnswers.Next("take photo" + Describe(options)));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
        {
            var size = options == null ? "" : ", " + options.PhotoSize.ToString().ToLowerInvariant() + " size";
            return Task.FromResult(MediaAnswers.Next("pick photo" + size));
        }

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
        {
            return Task.FromResult(MediaAnswers.Next("take video" + Describe(options)));
        }

        public Task<MediaFile> PickVideoAsync()
        {
            return Task.FromResult(MediaAnswers.Next("pick video"));
        }

        private static string Describe(StoreCameraMediaOptions options)
        {
            if (options == null)
                return "";
            return ", " + options.DefaultCamera.ToString().ToLowerInvariant() + " camera, "
                   + options.PhotoSize.ToString().ToLowerInvariant() + " size";
        }
    }
}
