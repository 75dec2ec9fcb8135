// Stand-in for GoogleApi.Entities.Common.Enums (assembly GoogleApi), written from this app's
// callers: Status.Ok (BookingWherePageViewModel's autocomplete check) and the AddressComponentType
// values it looks for in geocode and details results (Country, Locality,
// Administrative_Area_Level_2, Administrative_Area_Level_3, Postal_Code, Route, Street_Number).
// ZeroResults, NotFound and Administrative_Area_Level_1 are what the stand-in answers and ships.
// Both read and write Google's JSON names ("OK", "ZERO_RESULTS", "street_number", ...).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace GoogleApi.Entities.Common.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Status
    {
        [EnumMember(Value = "OK")]
        Ok,

        [EnumMember(Value = "ZERO_RESULTS")]
        ZeroResults,

        [EnumMember(Value = "NOT_FOUND")]
        NotFound
    }

    /// <summary>The Google name of each value is its name in lower case.</summary>
    public enum AddressComponentType
    {
        Street_Number,
        Route,
        Locality,
        Administrative_Area_Level_3,
        Administrative_Area_Level_2,
        Administrative_Area_Level_1,
        Country,
        Postal_Code
    }

    /// <summary>Reads and writes a list of AddressComponentType as Google's names
    /// (["route"], ["postal_code"]). A type that the app does not look for (such as "political")
    /// is left out.</summary>
    internal sealed class AddressComponentTypesConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(IEnumerable<AddressComponentType>).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var types = new List<AddressComponentType>();
            if (reader.TokenType == JsonToken.Null)
                return types;
            var known = Enum.GetValues(typeof(AddressComponentType)).Cast<AddressComponentType>()
                .ToDictionary(t => t.ToString().ToLowerInvariant());
            foreach (var name in JArray.Load(reader).Values<string>())
            {
                if (name != null && known.TryGetValue(name.ToLowerInvariant(), out var type))
                    types.Add(type);
            }
            return types;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            foreach (var type in (IEnumerable<AddressComponentType>)value)
                writer.WriteValue(type.ToString().ToLowerInvariant());
            writer.WriteEndArray();
        }
    }
}
