// Phone stand-in (stubs/Phone): what a browser view does on the phone. When a page shows a web view,
// or its address changes, the view goes through navigating and navigated; the map page's script
// "shortestroute" answers with the route between the points in the map address, as the map page
// would compute it (a straight line, stretched as roads are, at town speed).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Phone
{
    internal static class WebViews
    {
        private const double RoadFactor = 1.3;
        private const double MetresPerSecond = 11;

        private static readonly ConditionalWeakTable<WebView, object> hooked = new ConditionalWeakTable<WebView, object>();

        /// <summary>Every address the phone's web views have loaded, in order.</summary>
        public static List<string> Loaded { get; } = new List<string>();

        public static void Load(Page page)
        {
            foreach (WebView view in page.Descendants().OfType<WebView>())
            {
                if (hooked.TryGetValue(view, out _))
                {
                    continue;
                }
                hooked.Add(view, null);
                ((IWebViewController)view).EvaluateJavaScriptRequested += script => Task.FromResult(Evaluate(view, script));
                view.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == WebView.SourceProperty.PropertyName)
                    {
                        Navigate(view);
                    }
                };
                Navigate(view);
            }
        }

        private static string Address(WebView view) =>
            (view.Source as UrlWebViewSource)?.Url ?? (view.Source is HtmlWebViewSource ? "about:html" : null);

        private static void Navigate(WebView view)
        {
            string url = Address(view);
            if (url == null)
            {
                return;
            }
            var controller = (IWebViewController)view;
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, view.Source, url);
            controller.SendNavigating(navigating);
            if (navigating.Cancel)
            {
                Console.WriteLine($"[web] {url} (cancelled by the app)");
                return;
            }
            Loaded.Add(url);
            Console.WriteLine($"[web] {url}");
            // Nothing is fetched: the view is told it navigated with Success as soon as the app
            // lets the navigation go ahead, so a failed load never shows up.
            controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, view.Source, url, WebNavigationResult.Success));
        }

        private static string Evaluate(WebView view, string script)
        {
            // Any script but shortestroute gives null here, whereas a real web view runs the
            // script in its page and hands back the script's result.
            if (script != "shortestroute")
            {
                return null;
            }
            string url = Address(view);
            if (url == null || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return null;
            }
            var query = HttpUtility.ParseQueryString(uri.Query);
            if (!TryPoint(query["originlat"], query["originlng"], out double lat1, out double lng1) ||
                !TryPoint(query["destlat"], query["destlng"], out double lat2, out double lng2))
            {
                return null;
            }
            double metres = Math.Round(Haversine(lat1, lng1, lat2, lng2) * RoadFactor);
            double seconds = Math.Round(metres / MetresPerSecond);
            var leg = new
            {
                distance = new { value = metres, text = $"{metres / 1000:0.0} km" },
                duration = new { value = seconds, text = $"{seconds / 60:0} min" },
                steps = new[] { new { distance = new { value = metres }, duration = new { value = seconds } } },
            };
            return JsonConvert.SerializeObject(new { routes = new[] { new { legs = new[] { leg } } } });
        }

        private static bool TryPoint(string lat, string lng, out double latitude, out double longitude)
        {
            longitude = 0;
            return double.TryParse(lat, NumberStyles.Float, CultureInfo.InvariantCulture, out latitude) &&
                double.TryParse(lng, NumberStyles.Float, CultureInfo.InvariantCulture, out longitude);
        }

        private static double Haversine(double lat1, double lng1, double lat2, double lng2)
        {
            const double EarthRadius = 6371000;
            double dLat = (lat2 - lat1) * Math.PI / 180;
            double dLng = (lng2 - lng1) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return EarthRadius * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
