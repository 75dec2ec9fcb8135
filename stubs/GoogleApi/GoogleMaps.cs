// Stand-in for GoogleApi's GoogleMaps (assembly GoogleApi), written from this app's callers:
// GoogleMaps.Geocode.AddressGeocode.QueryAsync(AddressGeocodeRequest) in GeoUtils and
// GoogleMaps.Geocode.LocationGeocode.QueryAsync(LocationGeocodeRequest) in
// BookingWherePageViewModel. Both answer from the places the stand-in ships (PlaceBook); the key is
// accepted but not checked.
using System;
using System.Linq;
using System.Threading.Tasks;
using GoogleApi.Entities.Common;
using GoogleApi.Entities.Common.Enums;
using GoogleApi.Entities.Maps.Geocoding;
using GoogleApi.Entities.Maps.Geocoding.Address.Request;
using GoogleApi.Entities.Maps.Geocoding.Location.Request;

namespace GoogleApi
{
    public static class GoogleMaps
    {
        public static class Geocode
        {
            public static AddressGeocodeApi AddressGeocode { get; } = new AddressGeocodeApi();
            public static LocationGeocodeApi LocationGeocode { get; } = new LocationGeocodeApi();

            /// <summary>Address to places: those whose description and address hold every word of
            /// the address, the place whose description is the address first.</summary>
            public sealed class AddressGeocodeApi
            {
                public Task<GeocodeResponse> QueryAsync(AddressGeocodeRequest request)
                {
                    if (request == null)
                        throw new ArgumentNullException(nameof(request));
                    var results = PlaceBook.MatchAddress(request.Address).Select(ToResult).ToList();
                    return Task.FromResult(new GeocodeResponse(results.Count > 0 ? Status.Ok : Status.ZeroResults, results));
                }
            }

            /// <summary>Point to address: the nearest place.</summary>
            public sealed class LocationGeocodeApi
            {
                public Task<GeocodeResponse> QueryAsync(LocationGeocodeRequest request)
                {
                    if (request == null)
                        throw new ArgumentNullException(nameof(request));
                    var nearest = request.Location == null ? null : PlaceBook.Nearest(request.Location);
                    var results = nearest == null ? new GeocodeResult[0] : new[] { ToResult(nearest) };
                    return Task.FromResult(new GeocodeResponse(results.Length > 0 ? Status.Ok : Status.ZeroResults, results));
                }
            }

            private static GeocodeResult ToResult(Place place)
            {
                return new GeocodeResult(place.AddressComponents, new Geometry { Location = place.Location }, place.PlaceId);
            }
        }
    }
}
