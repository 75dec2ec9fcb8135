// Stand-in for Syncfusion's SfPullToRefresh and TransitionType (assembly Syncfusion.SfPullToRefresh.XForms), written from this app's callers.
// A ContentView that shows PullableContent; a pull (RaiseRefreshing) sets IsRefreshing and runs RefreshCommand, and
// EndRefreshing() clears IsRefreshing again. IsRefreshing binds two-way, so the view-model sees both changes.
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
    public enum TransitionType
    {
        Push
    }

    [ContentProperty(nameof(PullableContent))]
    public class SfPullToRefresh : ContentView
    {
        public static readonly BindableProperty PullableContentProperty = BindableProperty.Create(
            nameof(PullableContent), typeof(View), typeof(SfPullToRefresh), null,
            propertyChanged: (b, o, n) => ((SfPullToRefresh)b).Content = (View)n);

        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(
            nameof(IsRefreshing), typeof(bool), typeof(SfPullToRefresh), false, BindingMode.TwoWay);

        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(
            nameof(RefreshCommand), typeof(ICommand), typeof(SfPullToRefresh), null);

        public static readonly BindableProperty RefreshContentHeightProperty = BindableProperty.Create(
            nameof(RefreshContentHeight), typeof(double), typeof(SfPullToRefresh), 48d);

        public static readonly BindableProperty RefreshContentWidthProperty = BindableProperty.Create(
            nameof(RefreshContentWidth), typeof(double), typeof(SfPullToRefresh), 48d);

        public static readonly BindableProperty TransitionModeProperty = BindableProperty.Create(
            nameof(TransitionMode), typeof(TransitionType), typeof(SfPullToRefresh), TransitionType.Push);

        public View PullableContent
        {
            get => (View)GetValue(PullableContentProperty);
            set => SetValue(PullableContentProperty, value);
        }

        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }

        public ICommand RefreshCommand
        {
            get => (ICommand)GetValue(RefreshCommandProperty);
            set => SetValue(RefreshCommandProperty, value);
        }

        public double RefreshContentHeight
        {
            get => (double)GetValue(RefreshContentHeightProperty);
            set => SetValue(RefreshContentHeightProperty, value);
        }

        public double RefreshContentWidth
        {
            get => (double)GetValue(RefreshContentWidthProperty);
            set => SetValue(RefreshContentWidthProperty, value);
        }

        public TransitionType TransitionMode
        {
            get => (TransitionType)GetValue(TransitionModeProperty);
            set => SetValue(TransitionModeProperty, value);
        }

        /// <summary>Ends a refresh: IsRefreshing becomes false.</summary>
        public void EndRefreshing()
        {
            IsRefreshing = false;
        }

        /// <summary>The user pulls the content down: unless a refresh is already running, sets IsRefreshing and runs
        /// RefreshCommand when it can execute.</summary>
        public void RaiseRefreshing()
        {
            if (IsRefreshing)
                return;
            IsRefreshing = true;
            if (RefreshCommand?.CanExecute(null) == true)
                RefreshCommand.Execute(null);
        }
    }
}
