/*
 * ResourceDictionary filled from its paired XAML markup when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.ThemeResources
{
    public partial class BarbiereTheme : ResourceDictionary
    {
        public BarbiereTheme()
        {
            // Loads the resources declared in the XAML into this dictionary.
            InitializeComponent();
        }
    }
}
