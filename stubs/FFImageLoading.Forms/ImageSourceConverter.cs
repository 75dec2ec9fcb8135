// Stand-in for FFImageLoading's ImageSourceConverter (assembly FFImageLoading.Forms), written from this app's callers.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// Turns the text of an image source into an ImageSource: an http(s) address becomes a
    /// UriImageSource, anything else a FileImageSource named by the text.
    /// </summary>
    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;

            var text = value.Trim();
            if (Uri.TryCreate(text, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                return ImageSource.FromUri(uri);

            return ImageSource.FromFile(text);
        }
    }
}
