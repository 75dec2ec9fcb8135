/*
 * Process-wide static defaults: a company id, theme colour strings and feature visibility flags.
 */
namespace Melbetra
{
    public class AppSettings
    {
        public AppSettings()
        {
        }

        /// <summary>
        /// Read-only. AppSettingsHandler copies it into its own ID_Azienda and passes it to the
        /// feature and theme lookups.
        /// </summary>
        public readonly static string ID_Azienda = "";

        /// <summary>
        /// Colour defaults that stay in use until InitSettings replaces them with values from the
        /// theme service.
        /// </summary>
        public static string Primary = "042825";
        public static string PrimaryDark = "DBE9E6";
        public static string PrimaryDarkScuro = "DCFF00";
        public static string PrimaryDarkLight = "F3F9F8";
        public static string Accent = "00EBB1";
        public static string SelezioneMezzoColor = "b3b3b8";
        public static string PrimaryDarkDisabled =  "F3F9F8";
        public static string PrimaryDarkTextDisabled =  "F3F9F8";
        public static string PrimaryDarkBlackTextDisabled =  "F3F9F8";
        public static string PrimaryWithAlpha006 =  "F0F0F6";
	/// <summary>
	/// All three flags start false, so every feature stays hidden until InitSettings sets it.
	/// </summary>
	public static bool TourVisible = false;
	public static bool CarPoolingVisible = false;
	public static bool CarRentalVisible = false;


}
}
