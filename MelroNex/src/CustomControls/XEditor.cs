using Xamarin.Forms;

namespace MelroNex.CustomControls
{
    /// <summary>
    /// An Editor whose platform renderer draws it with the app's own look.
    /// </summary>
    public class XEditor : Editor
    {
    }
}
