using Xamarin.Forms;

namespace MelroNex.CustomControls
{
    /// <summary>
    /// An Entry whose platform renderer draws no border.
    /// </summary>
    public class EntryWithoutBorders : Entry
    {
    }
}
