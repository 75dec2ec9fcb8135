// Stand-in for namespaces of Xamarin.CommunityToolkit (assembly Xamarin.CommunityToolkit) that this app imports but uses nothing from.
namespace Xamarin.CommunityToolkit.Markup
{
    internal static class NamespaceMarker { }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    internal static class NamespaceMarker { }
}

namespace Xamarin.CommunityToolkit.ObjectModel
{
    internal static class NamespaceMarker { }
}
