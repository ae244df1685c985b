/*
 * Page whose back button, instead of leaving, makes its view model continue without notifications.
 */
using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class PopUpAttivaNotifiche : ContentPage
    {
        public PopUpAttivaNotifiche()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ViewModels.PopUpAttivaNotificheViewModel).UsaSenzaNotifiche();
            // Returning true marks the press as handled, so the page stays open.
            return true;
        }
    }
}
