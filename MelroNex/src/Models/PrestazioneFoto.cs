using Xamarin.Forms;

namespace MelroNex.Models
{
    /// <summary>
    /// One photo of a service or of the shop's gallery, shown from its storage address.
    /// </summary>
    public class PrestazioneFoto
    {
        public ImageSource PhotoImageSource { get; set; }
    }
}
