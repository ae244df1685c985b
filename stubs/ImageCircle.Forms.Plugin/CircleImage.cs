// Stands in for ImageCircle.Forms.Plugin.Abstractions.CircleImage: a plain Xamarin.Forms Image (the circle crop is not drawn).
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
    }
}
