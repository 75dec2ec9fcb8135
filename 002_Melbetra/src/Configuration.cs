namespace Melbetra
{
    public static class Configuration
    {
        /// <summary>
        /// Independent of Globals.IsStaging; both must be set to move the whole app between test
        /// and live.
        /// </summary>
        public static bool IsStaging = false;

        /// <summary>
        /// The root of every server address when the environment variable MELBETRA_SERVER names
        /// one (e.g. "http://127.0.0.1:5000/", a stand-in server); unset, the addresses below,
        /// live or staging, are used.
        /// </summary>
        public static string ServerRoot => System.Environment.GetEnvironmentVariable("MELBETRA_SERVER");
        /// <summary>
        /// WS Path for mobile Api
        /// </summary>
        public static string BasePath
        { 
            get 
            { 
                return ServerRoot ?? (IsStaging ? "https://staging.ridesglobal.example/" : "https://www.ridesweb.example/");
            } 
        } 
        /// <summary>
        /// Both paths end with "/" so relative service names can be appended without adding a
        /// separator.
        /// </summary>
        public static string BaseWSPath
        {
            get
            {
                return ServerRoot != null ? ServerRoot + "MelbetraWS/" : IsStaging ? "https://staging.ridesglobal.example/MelbetraNewTest/MelbetraWS/" : "https://www.ridesweb.example/MelbetraNew/MelbetraWS/";
            }
        }

        /// <summary>
        /// WS Path for Collabora Online
        /// </summary>
        public static string BaseCollaboraWSPath
        {
            get 
            { 
                return ServerRoot != null ? ServerRoot + "CollaboraWS/" : IsStaging ? "https://staging.ridesglobal.example/MelbetraNewTest/CollaboraWS/" : "https://app.ridesglobal.example/MelbetraNew/CollaboraWS/";
            } 
        }

        /// <summary>
        /// Web Path for javascripts
        /// </summary>
        public static string BaseWebPath
        { 
            get 
            {
                // The live address uses http while staging uses https, so live requests here go
                // unencrypted.
                return ServerRoot ?? (IsStaging ? "https://staging.ridesglobal.example/MelbetraNewTest/" : "http://www.ridesweb.example/MelbetraNew/");
            } 
        }

        /// <summary>
        /// Path for Contents
        /// </summary>
        public static string ContentPath
        { 
            get 
            {
                // The staging path has no trailing "/" but the live one does; callers joining
                // paths must handle both.
                return ServerRoot ?? (IsStaging ? "https://staging.ridesglobal.example/MelbetraTest" : "http://www.ridesweb.example/MelbetraNew/");
            } 
        }
    }
}
