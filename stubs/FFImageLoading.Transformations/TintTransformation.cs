// Stand-in for FFImageLoading's TintTransformation (assembly FFImageLoading.Transformations), written from this app's callers.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    /// <summary>
    /// Tints a picture with a colour given as hex text. With EnableSolidColor the picture's
    /// shape is filled with that colour alone.
    /// </summary>
    public class TintTransformation : ITransformation
    {
        public string HexColor { get; set; }

        public bool EnableSolidColor { get; set; }
    }
}
