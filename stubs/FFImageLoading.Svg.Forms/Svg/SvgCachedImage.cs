// Stand-in for FFImageLoading.Svg.Forms' SvgCachedImage (the package is not served here), written from the
// project's callers: the cached image view used for the SVG resources, with Source and Aspect from CachedImage.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }
}
