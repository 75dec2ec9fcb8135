/*
 * Builds an Android GradientDrawable for use as a view background, with a fill color, an optional
 * stroke and rounding on the corners chosen by flags. Each instance holds only its latest
 * drawable. It disposes the previous one on every call and on Dispose, so a drawable returned
 * earlier must not be used after the next call.
 */
using System;
using Android.Graphics.Drawables;
using Melbetra.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Melbetra.Droid.Renderers
{
    public class BorderRenderer : IDisposable
    {
        /// <summary>
        /// The one drawable this instance owns. Each GetBorderBackground call replaces it and
        /// Dispose releases it.
        /// </summary>
        private GradientDrawable _background;


        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the disposing path releases the drawable, and the null field makes repeated
            // calls do nothing.
            if (!disposing || _background == null) return;
            _background.Dispose();
            _background = null;
        }

        public Drawable GetBorderBackground(Color borderColor, Color backgroundColor, float borderWidth, float borderRadius, BorderRadiusEffect.CornerFlags flags)
        {
            // The previous drawable is released first, so one returned by an earlier call is no
            // longer valid.
            if (_background != null)
            {
                _background.Dispose();
                _background = null;
            }
            // Negative widths and radii are clamped to 0, and Color.Default becomes transparent.
            borderWidth = borderWidth > 0 ? borderWidth : 0;
            borderRadius = borderRadius > 0 ? borderRadius : 0;
            borderColor = borderColor != Color.Default ? borderColor : Color.Transparent;
            backgroundColor = backgroundColor != Color.Default ? backgroundColor : Color.Transparent;
            // Converts Forms device-independent units to pixels for the current Android context.
            var androidBorderWidth = Forms.Context.ToPixels(borderWidth);
            var androidBorderRadius = Forms.Context.ToPixels(borderRadius);
            var topLeftCornerRadius = flags.HasFlag(BorderRadiusEffect.CornerFlags.TopLeft) ? androidBorderRadius : 0;
            var topRightCornerRadius = flags.HasFlag(BorderRadiusEffect.CornerFlags.TopRight) ? androidBorderRadius : 0;
            var bottomLeftCornerRadius = flags.HasFlag(BorderRadiusEffect.CornerFlags.BottomLeft) ? androidBorderRadius : 0;
            var bottomRightCornerRadius = flags.HasFlag(BorderRadiusEffect.CornerFlags.BottomRight) ? androidBorderRadius : 0;
            // SetCornerRadii expects x and y radius pairs in the order top-left, top-right,
            // bottom-right, bottom-left, so each value appears twice and bottom-right comes before
            // bottom-left.
            var array = new float[] { topLeftCornerRadius, topLeftCornerRadius, topRightCornerRadius, topRightCornerRadius, bottomRightCornerRadius, bottomRightCornerRadius, bottomLeftCornerRadius, bottomLeftCornerRadius };
            _background = new GradientDrawable();
            _background.SetColor((int)backgroundColor.ToAndroid());
            // HasFlag is true only when every bit of All is set. Then one uniform radius is used
            // instead of the array.
            if (flags.HasFlag(BorderRadiusEffect.CornerFlags.All))
            {
                _background.SetCornerRadius(androidBorderRadius);
            }
            else
            {
                _background.SetCornerRadii(array);
            }

            // No stroke is drawn for a transparent or defaulted border color or a zero width. The
            // cast truncates the width, so 1.5 pixels becomes 1.
            if (borderColor != Color.Transparent && androidBorderWidth > 0)
            {
                _background.SetStroke((int)androidBorderWidth, borderColor.ToAndroid());
            }

            return _background;
        }

    }
}
