using System;
using System.Collections.Generic;

namespace Melbetra.Models
{
    /// <summary>
    /// A position sent to the server, with the trip status change it goes with. Coordinates,
    /// altitude and speed are text; UTC is the fix time.
    /// </summary>
    public class GeolocationItem
    {
        /// <summary>
        /// Null when the position belongs to no trip.
        /// </summary>
        public int? IdViaggio { get; set; }
        public string Lat { get; set; }
        public string Lng { get; set; }
        public string Alt { get; set; }
        public string Vel { get; set; }
        public DateTime UTC { get; set; }
        public string OldStatoViaggio { get; set; }
        public string NewStatoViaggio { get; set; }
    }

    /// <summary>
    /// A point of CalculateCostModel. No member of it is used.
    /// </summary>
    public class Point
    {
    }

    /// <summary>
    /// The route the map page returns from its "shortestroute" script, in the shape of a Google
    /// Directions result: metres and seconds are in Value.
    /// </summary>
    public class JsRoute
    {
        public List<JsRouteItem> Routes { get; set; }
    }

    public class JsRouteItem
    {
        public List<JsRouteLeg> Legs { get; set; }
    }

    public class JsRouteLeg
    {
        public JsRouteValue Distance { get; set; }
        public List<JsRouteStep> Steps { get; set; }
    }

    public class JsRouteStep
    {
        public JsRouteValue Duration { get; set; }
    }

    public class JsRouteValue
    {
        public double? Value { get; set; }
    }

    /// <summary>
    /// An address suggested while typing, with the Places prediction it came from.
    /// </summary>
    public class MelbetraSuggestion
    {
        public string Description { get; set; }
        public string PlaceId { get; set; }
        public GoogleApi.Entities.Places.Common.Prediction Prediction { get; set; }
    }

    /// <summary>
    /// The Google geocode JSON that viaggi/getcoords returns: results[].geometry.location.
    /// </summary>
    public class Rootobject
    {
        public List<Result> results { get; set; }
    }

    public class Result
    {
        public GeocodeGeometry geometry { get; set; }
    }

    public class GeocodeGeometry
    {
        public GeocodeLocation location { get; set; }
    }

    public class GeocodeLocation
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    /// <summary>
    /// The customer's minimum notice for a booking, in minutes.
    /// </summary>
    public class MinutiCliente
    {
        public int? Tempo_inserimento { get; set; }
    }

    /// <summary>
    /// A province of the marketplace filter, for example "MI".
    /// </summary>
    public class ProvinciaModel
    {
        public string Provincia { get; set; }
    }

    /// <summary>
    /// Two provinces are the same when their names match ignoring case.
    /// </summary>
    public class ProvinciaComparer : IEqualityComparer<ProvinciaModel>
    {
        public bool Equals(ProvinciaModel x, ProvinciaModel y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return string.Equals(x.Provincia, y.Provincia, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(ProvinciaModel obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj?.Provincia ?? string.Empty);
        }
    }
}
