using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace MelroNex.CustomControls
{
    /// <summary>
    /// A chip group with a corner radius for its chips.
    /// </summary>
    public class CustomChipGroup : SfChipGroup
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create("CornerRadius", typeof(Thickness), typeof(CustomChipGroup), default(Thickness));
    }
}
