using MelroNex.ViewModels;
using Xamarin.Forms;

namespace MelroNex.Views
{
    /// <summary> pagina per mostrare l'elenco degli abbonamenti acquistati, comprese eventuali disponibilità residue </summary>
    public partial class ElencoAbbonamenti : ContentPage
    {
        /// <summary> costruttore senza XAML né navigazione; la pagina si costruisce con ElencoAbbonamenti() </summary>
        public void ElencoAbbonamentiDaCodice()
        {
            // OnAppearing casts to this type with "as", so a different binding context yields null
            // and throws there.
            BindingContext = new ElencoAbbonamentiViewModel();
        }

        /// <summary> chiamato quando la pagina sta andando in display </summary>
        protected override void OnAppearing()
        {
            (BindingContext as ElencoAbbonamentiViewModel).Inizializza();

            // Inizializza runs on every appearance, not just the first, keeping the list current.
            base.OnAppearing();
        }
    }
}
