// Stand-in for GoogleApi.Entities.Common (assembly GoogleApi), written from this app's callers:
// new Coordinate(latitude, longitude) with Latitude and Longitude (ViaggiModel in MvvmTypes.cs,
// GeoUtils, the BookingWhere/BookingWhen/BookingConferma view-models), a result's
// Geometry.Location and AddressComponents { Types, LongName, ShortName }. Coordinate reads and
// writes JSON as Google's {"lat","lng"} (the geocode JSON that BookingConferma deserializes), and
// also reads {"Latitude","Longitude"}.
using System;
using System.Collections.Generic;
using GoogleApi.Entities.Common.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GoogleApi.Entities.Common
{
    [JsonConverter(typeof(CoordinateConverter))]
    public class Coordinate
    {
        public Coordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class Geometry
    {
        [JsonConstructor]
        internal Geometry()
        {
        }

        [JsonProperty("location")]
        public Coordinate Location { get; internal set; }
    }

    public class AddressComponent
    {
        [JsonConstructor]
        internal AddressComponent()
        {
        }

        [JsonProperty("long_name")]
        public string LongName { get; internal set; }

        [JsonProperty("short_name")]
        public string ShortName { get; internal set; }

        [JsonProperty("types")]
        [JsonConverter(typeof(AddressComponentTypesConverter))]
        public IEnumerable<AddressComponentType> Types { get; internal set; } = new AddressComponentType[0];
    }

    /// <summary>Coordinate as {"lat":..,"lng":..}; reading also takes "latitude"/"longitude" in any case.</summary>
    internal sealed class CoordinateConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Coordinate);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            var json = JObject.Load(reader);
            double Read(string shortName, string longName)
            {
                var token = json.GetValue(shortName, StringComparison.OrdinalIgnoreCase)
                            ?? json.GetValue(longName, StringComparison.OrdinalIgnoreCase);
                return token == null || token.Type == JTokenType.Null ? 0 : token.Value<double>();
            }
            return new Coordinate(Read("lat", "latitude"), Read("lng", "longitude"));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var coordinate = (Coordinate)value;
            writer.WriteStartObject();
            writer.WritePropertyName("lat");
            writer.WriteValue(coordinate.Latitude);
            writer.WritePropertyName("lng");
            writer.WriteValue(coordinate.Longitude);
            writer.WriteEndObject();
        }
    }
}
