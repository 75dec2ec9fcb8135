// Stand-in for the namespace Syncfusion.XForms.MaskedEdit (assembly Syncfusion.SfMaskedEdit.XForms), which an app
// file imports without using anything from it.
namespace Syncfusion.XForms.MaskedEdit
{
    internal static class NamespaceMarker { }
}
