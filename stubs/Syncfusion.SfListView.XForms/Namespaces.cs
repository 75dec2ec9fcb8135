// Stand-in for the namespace Syncfusion.SfListView.XForms (assembly Syncfusion.SfListView.XForms), which an app file
// imports without using anything from it.
namespace Syncfusion.SfListView.XForms
{
    internal static class NamespaceMarker { }
}
