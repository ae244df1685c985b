using Xamarin.Forms;

namespace MelroNex.CustomControls
{
    /// <summary>
    /// A SearchBar whose platform renderer draws no border.
    /// </summary>
    public class SearchBarWithoutBorders : SearchBar
    {
    }
}
