using Xamarin.Forms;

namespace MelroNex.Views;

public partial class GestionePrenotazioni : ContentPage
{
}
