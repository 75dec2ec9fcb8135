// Stand-in for XFPINView's BoxShapeType (assembly XFPINView), written from this app's callers.
namespace XFPINView.Helpers
{
    /// <summary>The shape of each box of a PINView (the app spells Squere).</summary>
    public enum BoxShapeType
    {
        Squere,
        RoundCorner
    }
}
