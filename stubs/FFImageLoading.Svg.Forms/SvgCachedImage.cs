// Stand-in for FFImageLoading's SvgCachedImage (assembly FFImageLoading.Svg.Forms), written from this app's callers.
using System.Collections.Generic;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    /// <summary>
    /// A CachedImage that shows an SVG file. ReplaceStringMap holds the text replacements made in
    /// the SVG before it is drawn (the app uses it to recolour icons).
    /// </summary>
    public class SvgCachedImage : CachedImage
    {
        public static readonly BindableProperty ReplaceStringMapProperty =
            BindableProperty.Create(nameof(ReplaceStringMap), typeof(Dictionary<string, string>), typeof(SvgCachedImage));

        public Dictionary<string, string> ReplaceStringMap
        {
            get => (Dictionary<string, string>)GetValue(ReplaceStringMapProperty);
            set => SetValue(ReplaceStringMapProperty, value);
        }
    }
}
