// Stands in for FFImageLoading.Svg.Forms.SvgCachedImage: a CachedImage (so a plain Image) showing an SVG source.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }
}
