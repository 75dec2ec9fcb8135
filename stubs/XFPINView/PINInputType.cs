// Stand-in for XFPINView's PINInputType (assembly XFPINView), written from this app's callers.
namespace XFPINView.Helpers
{
    /// <summary>The kind of keyboard a PINView asks for.</summary>
    public enum PINInputType
    {
        AlphaNumeric,
        Text
    }
}
