// Stand-in for GoogleApi's geocoding entities (assembly GoogleApi), written from this app's callers:
// new AddressGeocodeRequest { Address, Key } (GeoUtils), new LocationGeocodeRequest { Location, Key }
// (BookingWherePageViewModel), and GeocodeResponse with Results[].Geometry.Location,
// Results[].AddressComponents and Results[].PlaceId (BookingWherePageViewModel), which
// BookingConfermaViewModel also deserializes with Newtonsoft from Google's geocode JSON ("results",
// "geometry", "location", "address_components", "status").
using System.Collections.Generic;
using GoogleApi.Entities.Common;
using GoogleApi.Entities.Common.Enums;
using Newtonsoft.Json;

namespace GoogleApi.Entities.Maps.Geocoding
{
    public class GeocodeResponse
    {
        [JsonConstructor]
        internal GeocodeResponse()
        {
        }

        internal GeocodeResponse(Status status, IEnumerable<GeocodeResult> results)
        {
            Status = status;
            Results = results;
        }

        [JsonProperty("status")]
        public Status Status { get; internal set; }

        [JsonProperty("results")]
        public IEnumerable<GeocodeResult> Results { get; internal set; } = new GeocodeResult[0];
    }

    public class GeocodeResult
    {
        [JsonConstructor]
        internal GeocodeResult()
        {
        }

        internal GeocodeResult(IEnumerable<AddressComponent> addressComponents, Geometry geometry, string placeId)
        {
            AddressComponents = addressComponents;
            Geometry = geometry;
            PlaceId = placeId;
        }

        [JsonProperty("address_components")]
        public IEnumerable<AddressComponent> AddressComponents { get; internal set; } = new AddressComponent[0];

        [JsonProperty("geometry")]
        public Geometry Geometry { get; internal set; }

        [JsonProperty("place_id")]
        public string PlaceId { get; internal set; }
    }
}

namespace GoogleApi.Entities.Maps.Geocoding.Address.Request
{
    public class AddressGeocodeRequest
    {
        public string Address { get; set; }

        /// <summary>Accepted and not checked.</summary>
        public string Key { get; set; }
    }
}

namespace GoogleApi.Entities.Maps.Geocoding.Location.Request
{
    public class LocationGeocodeRequest
    {
        public Coordinate Location { get; set; }

        /// <summary>Accepted and not checked.</summary>
        public string Key { get; set; }
    }
}
