// Stand-in for namespaces of Rg.Plugins.Popup (assembly Rg.Plugins.Popup) that this app imports but uses nothing from.
namespace Rg.Plugins.Popup.Services
{
    internal static class NamespaceMarker { }
}

namespace Rg.Plugins.Popup.Extensions
{
    internal static class NamespaceMarker { }
}

namespace Rg.Plugins.Popup.Contracts
{
    internal static class NamespaceMarker { }
}
