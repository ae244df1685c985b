/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogPrefissi : ContentPage
    {
        public DialogPrefissi()
        {
            // Builds the controls declared in XAML; named elements stay null until it runs.
            InitializeComponent();
        }
    }
}
