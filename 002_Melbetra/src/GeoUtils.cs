/*
 * Geocodes a free-text address through the GoogleApi library and returns the first match's
 * coordinate, or null when nothing matches.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GoogleApi;
using GoogleApi.Entities.Common;
using GoogleApi.Entities.Maps.Directions.Request;
using GoogleApi.Entities.Maps.DistanceMatrix.Request;
using GoogleApi.Entities.Maps.Geocoding.Address.Request;
using GoogleApi.Entities.Maps.Geocoding.Location.Request;
using GoogleApi.Entities.Maps.StaticMaps.Request;

namespace Melbetra
{
    internal static class GeoUtils
    {
        public static async Task<Coordinate> GeocodeFromAddress(String address)
        {
            AddressGeocodeRequest address_request = new AddressGeocodeRequest()
            {
                Address = address,
				Key = Globals.GoogleAPI_geocode,
			};

            var geocodeResponse = await GoogleMaps.Geocode.AddressGeocode.QueryAsync(address_request);

            // With no results the method returns null, so callers must check before use; only the
            // first result is taken.
            if (geocodeResponse.Results.ToList().Count > 0)
            {
                Coordinate _tempLocation = new Coordinate(geocodeResponse.Results.First().Geometry.Location.Latitude, geocodeResponse.Results.First().Geometry.Location.Longitude);
                return _tempLocation;
            }

            return null;
        }
    }
}
