// Stand-in for namespaces of Syncfusion's data source (assembly Syncfusion.DataSource.Portable) that app
// files import without using anything from them.
namespace Syncfusion.DataSource.Portable
{
    internal static class NamespaceMarker { }
}

namespace Syncfusion.Data.Extensions
{
    internal static class NamespaceMarker { }
}
