/*
 * Holds process-wide static state: device and app identity, Google API keys drawn from a rotating
 * key service, and base URLs for the booking APIs and the Nexi gateway.
 */
using System;
using Xamarin.Essentials;

namespace Melbetra
{
	public class Globals
	{
        public static readonly String SyncfusionKey = "YOUR_SYNCFUSION_LICENSE_KEY";

        public static String DeviceOs;
        public static String AppVersion;
        public static string AppKey;

        //Copiare nella seguente proprietà il numero di telefono dell'utenza dove ricevere le telefonate e gli SMS
        public static string MelbetraContactNumber = "";

		/// <summary>
		/// Every read of any of these four properties calls GetNextKey, so they share one source
		/// and two reads of the same property can return different keys.
		/// </summary>
		public static string GoogleAPI_from { get { return Services.GoogleApiKeyService.GetNextKey(); } }
		public static string GoogleAPI_to { get { return Services.GoogleApiKeyService.GetNextKey(); } }
		public static string GoogleAPI_geocode { get { return Services.GoogleApiKeyService.GetNextKey(); } }
		public static string GoogleAPI_other { get { return Services.GoogleApiKeyService.GetNextKey(); } }

		public static string MelbetraRegistrationAPIUrl { get { return Configuration.ServerRoot?.TrimEnd('/') ?? (IsStaging ? "https://api-dev.ridebooking.example" : "https://api-prod.ridebooking.example"); } }
		public static string MelbetraPaymentAPIUrl { get { return Configuration.ServerRoot?.TrimEnd('/') ?? (IsStaging ? "https://api-dev.ridebooking.example" : "https://api-prod.ridebooking.example"); } }
		public static string MelbetraClientiAPIUrl { get { return Configuration.ServerRoot?.TrimEnd('/') ?? (IsStaging ? "https://api-dev.ridebooking.example" : "https://api-prod.ridebooking.example"); } }
		public static string MelbetraViaggiAPIUrl { get { return Configuration.ServerRoot?.TrimEnd('/') ?? (IsStaging ? "https://api-dev.ridebooking.example" : "https://api-prod.ridebooking.example"); } }
		public static string MelbetraThemeAPIUrl { get { return Configuration.ServerRoot?.TrimEnd('/') ?? (IsStaging ? "https://api-dev.ridebooking.example" : "https://api-prod.ridebooking.example"); } }

        /// <summary>
        /// Here the root keeps its slash and gets "nexi/DispatcherServlet?" appended, ending in "?"
        /// so query parameters can follow.
        /// </summary>
        public static String BaseNexiUrl { get => Configuration.ServerRoot != null ? Configuration.ServerRoot + "nexi/DispatcherServlet?" : IsStaging ? "https://int-ecommerce.nexi.it/ecomm/ecomm/DispatcherServlet?" : "https://ecommerce.nexi.it/ecomm/ecomm/DispatcherServlet?"; }

        public static Location UserLastLocation = null;

		/// <summary>
		/// The URL getters in this class read this flag, not Configuration.IsStaging; setting one
		/// leaves the other unchanged.
		/// </summary>
		public static Boolean IsStaging = false;
	}
}
