// Stand-in for FFImageLoading's transformation interface (namespace FFImageLoading.Work), written from this app's callers.
namespace FFImageLoading.Work
{
    /// <summary>A change applied to a loaded picture; CachedImage.Transformations holds these.</summary>
    public interface ITransformation
    {
    }
}
