using Acr.UserDialogs;
using MelroNex.Models;
using MelroNex.ViewModels;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
#pragma warning disable AvoidAwaitingFromTryContinueWithAndCatch
#pragma warning disable AvoidAwaitingTaskResultInAValueGetter
namespace MelroNex.Views
{
    public partial class ElencoGiftCard : ContentPage
    {
    }
}
