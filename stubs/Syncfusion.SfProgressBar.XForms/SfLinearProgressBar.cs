// Stand-in for Syncfusion's SfLinearProgressBar (assembly Syncfusion.SfProgressBar.XForms), written from this app's callers.
// A Xamarin.Forms ProgressBar that can also run without a known end (IsIndeterminate) and has a track height.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public class SfLinearProgressBar : Xamarin.Forms.ProgressBar
    {
        public static readonly BindableProperty IsIndeterminateProperty = BindableProperty.Create(
            nameof(IsIndeterminate), typeof(bool), typeof(SfLinearProgressBar), false);

        public static readonly BindableProperty TrackHeightProperty = BindableProperty.Create(
            nameof(TrackHeight), typeof(double), typeof(SfLinearProgressBar), 5d);

        public bool IsIndeterminate
        {
            get => (bool)GetValue(IsIndeterminateProperty);
            set => SetValue(IsIndeterminateProperty, value);
        }

        public double TrackHeight
        {
            get => (double)GetValue(TrackHeightProperty);
            set => SetValue(TrackHeightProperty, value);
        }
    }
}
