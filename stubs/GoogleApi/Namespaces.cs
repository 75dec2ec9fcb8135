// Stand-in for GoogleApi namespaces (assembly GoogleApi) that this app's GeoUtils imports and uses
// nothing from: Maps.Directions.Request, Maps.DistanceMatrix.Request and Maps.StaticMaps.Request.
namespace GoogleApi.Entities.Maps.Directions.Request
{
    internal static class NamespaceMarker
    {
    }
}

namespace GoogleApi.Entities.Maps.DistanceMatrix.Request
{
    internal static class NamespaceMarker
    {
    }
}

namespace GoogleApi.Entities.Maps.StaticMaps.Request
{
    internal static class NamespaceMarker
    {
    }
}
