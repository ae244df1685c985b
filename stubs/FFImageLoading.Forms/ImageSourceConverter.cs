// Stands in for FFImageLoading.Forms.ImageSourceConverter: a source text ("resource://...", a URL, a file) turned into
// the Xamarin.Forms image source that names it.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString(value);
    }
}
