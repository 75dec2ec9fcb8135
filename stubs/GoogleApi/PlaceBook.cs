// Stand-in for Google's place data behind GoogleApi (assembly GoogleApi): the places this stand-in
// ships in places.json (stations, airports, landmarks and streets of Milan, Rome and Turin), and the
// searches that GoogleMaps and GooglePlaces make in them: by words of a text, by id, by distance.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using GoogleApi.Entities.Common;
using Newtonsoft.Json;

namespace GoogleApi
{
    internal sealed class Place
    {
        [JsonProperty("place_id")]
        public string PlaceId { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("terms")]
        public List<string> Terms { get; set; }

        [JsonProperty("location")]
        public Coordinate Location { get; set; }

        [JsonProperty("address_components")]
        public List<AddressComponent> AddressComponents { get; set; }
    }

    internal static class PlaceBook
    {
        private static readonly Lazy<IReadOnlyList<Place>> All = new Lazy<IReadOnlyList<Place>>(Load);

        /// <summary>Places whose description holds every word of the input (any case, any accents),
        /// nearest to near first when given, else in the file's order. A blank input matches none.</summary>
        public static IEnumerable<Place> MatchInput(string input, Coordinate near)
        {
            var words = Words(input);
            if (words.Length == 0)
                return new Place[0];
            var found = All.Value.Where(p =>
            {
                var text = Fold(p.Description);
                return words.All(w => text.Contains(w));
            });
            return near == null ? found : found.OrderBy(p => DistanceKm(near, p.Location));
        }

        /// <summary>Places whose description and address components hold every whole word of the
        /// address; the place whose description is the address comes first.</summary>
        public static IEnumerable<Place> MatchAddress(string address)
        {
            var words = Words(address);
            if (words.Length == 0)
                return new Place[0];
            var exact = Fold(address).Trim();
            return All.Value
                .Where(p =>
                {
                    var names = p.AddressComponents.SelectMany(c => new[] { c.LongName, c.ShortName });
                    var tokens = new HashSet<string>(Words(p.Description + " " + string.Join(" ", names)));
                    return words.All(tokens.Contains);
                })
                .OrderBy(p => Fold(p.Description) == exact ? 0 : 1);
        }

        public static Place Find(string placeId)
        {
            return All.Value.FirstOrDefault(p => p.PlaceId == placeId);
        }

        public static Place Nearest(Coordinate point)
        {
            return All.Value.OrderBy(p => DistanceKm(point, p.Location)).FirstOrDefault();
        }

        /// <summary>Great-circle distance on a sphere of the Earth's mean radius.</summary>
        public static double DistanceKm(Coordinate a, Coordinate b)
        {
            const double radiusKm = 6371.0;
            double Rad(double degrees) => degrees * Math.PI / 180.0;
            var dLat = Rad(b.Latitude - a.Latitude);
            var dLng = Rad(b.Longitude - a.Longitude);
            var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                    + Math.Cos(Rad(a.Latitude)) * Math.Cos(Rad(b.Latitude)) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 2 * radiusKm * Math.Asin(Math.Min(1.0, Math.Sqrt(h)));
        }

        /// <summary>The words of a text, lower case and without accents, split at anything that is
        /// not a letter or a digit.</summary>
        private static string[] Words(string text)
        {
            var folded = Fold(text ?? "");
            var chars = folded.Select(c => char.IsLetterOrDigit(c) ? c : ' ').ToArray();
            return new string(chars).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string Fold(string text)
        {
            var decomposed = text.ToLowerInvariant().Normalize(NormalizationForm.FormD);
            var kept = decomposed.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark);
            return new string(kept.ToArray()).Normalize(NormalizationForm.FormC);
        }

        private static IReadOnlyList<Place> Load()
        {
            using (var stream = typeof(PlaceBook).Assembly.GetManifestResourceStream("GoogleApi.places.json"))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                return JsonConvert.DeserializeObject<List<Place>>(reader.ReadToEnd());
        }
    }
}
