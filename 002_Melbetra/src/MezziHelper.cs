/*
 * Turns a vehicle category code into catalog text. Codes are either image names such as "e.png" or
 * plain names such as "SUV". Each code maps to a key ending in ClassLabel, or in ClassTitle when
 * searchTitle is true, and the catalog's value for that key is returned.
 */
namespace Melbetra
{
    public static class MezziHelper
    {
        public static string GetLabelForCategory(string category, Interfaces.IAppCatalog catalog, bool searchTitle = false)
        {
            // A null, empty or whitespace category returns an empty string without querying the
            // catalog.
            if (string.IsNullOrWhiteSpace(category))
                return string.Empty;

            string key;
            if (searchTitle)
                key = getCategoryTitle(category);
            else
                key = getCategoryLabel(category);

            // For an unlisted category the key is empty, and the catalog is still queried with
            // that empty key; "x.png" is one example.
            return catalog.GetValue(key);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "suv" or "E.png" falls through to the default.
        /// </summary>
        static string getCategoryLabel(string category)
        {
            switch (category)
            {
                case "e.png":
                    return "BusinessClassLabel";
                case "s.png":
                    return "LuxuryClassLabel";
                case "t.png":
                    return "GreenClassLabel";
                case "v.png":
                    return "VanClassLabel";
                case "b.png":
                    return "BusClassLabel";
                case "SUV":
                    return "SUVClassLabel";
                case "Economy":
                    return "EconomyClassLabel";
                case "EconomyVAN":
                    return "EconomyVANClassLabel";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Covers the same categories as getCategoryLabel, with Title in place of Label. Keep both
        /// switches in step when a category is added.
        /// </summary>
        static string getCategoryTitle(string category)
        {
            switch (category)
            {
                case "e.png":
                    return "BusinessClassTitle";
                case "s.png":
                    return "LuxuryClassTitle";
                case "t.png":
                    return "GreenClassTitle";
                case "v.png":
                    return "VanClassTitle";
                case "b.png":
                    return "BusClassTitle";
                case "SUV":
                    return "SUVClassTitle";
                case "Economy":
                    return "EconomyClassTitle";
                case "EconomyVAN":
                    return "EconomyVANClassTitle";

                default:
                    return string.Empty;
            }
        }
    }
}
