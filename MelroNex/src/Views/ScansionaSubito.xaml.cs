/*
 * Xamarin.Forms page that loads its XAML layout and blocks hardware back navigation.
 */
using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class ScansionaSubito : ContentPage
    {
        public ScansionaSubito()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning true marks the back press handled, so the page stays open.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
    }
}
