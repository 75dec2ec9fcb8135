// Stand-in for Xamarin.CommunityToolkit's XCT initializer (assembly Xamarin.CommunityToolkit), written from this app's callers.
namespace Xamarin.CommunityToolkit.Helpers
{
    /// <summary>Called once at start so the app keeps its reference to this library.</summary>
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}
