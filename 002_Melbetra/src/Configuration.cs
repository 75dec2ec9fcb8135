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
        /// WS Path for mobile Api
        /// </summary>
        public static string BasePath
        { 
            get 
            { 
                return IsStaging ? "https://staging.ridesglobal.example/" : "https://www.ridesweb.example/";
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
                return IsStaging ? "https://staging.ridesglobal.example/MelbetraNewTest/MelbetraWS/" : "https://www.ridesweb.example/MelbetraNew/MelbetraWS/";
            }
        }

        /// <summary>
        /// WS Path for Collabora Online
        /// </summary>
        public static string BaseCollaboraWSPath
        {
            get 
            { 
                return IsStaging ? "https://staging.ridesglobal.example/MelbetraNewTest/CollaboraWS/" : "https://app.ridesglobal.example/MelbetraNew/CollaboraWS/"; 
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
                return IsStaging ? "https://staging.ridesglobal.example/MelbetraNewTest/" : "http://www.ridesweb.example/MelbetraNew/";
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
                return IsStaging ? "https://staging.ridesglobal.example/MelbetraTest" : "http://www.ridesweb.example/MelbetraNew/";
            } 
        }
    }
}
