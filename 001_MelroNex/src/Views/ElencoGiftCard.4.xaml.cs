using Acr.UserDialogs;
using MelroNex.Azure_Function.Functions;
using MelroNex.Enums;
using MelroNex.Models;
using MelroNex.Repositories;
using MelroNex.ViewModels;
using CommonServiceLocator;
using Essential.Security;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
#pragma warning disable AvoidAwaitingFromTryContinueWithAndCatch
#pragma warning disable AvoidAwaitingTaskResultInAValueGetter
namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElencoGiftCard : ContentPage
    {
        /// <summary>
        /// Code-behind only wires up the XAML; the card list, totals and used amounts come from
        /// bindings declared in the markup.
        /// </summary>
        public ElencoGiftCard()
        {
            // Must run before any named XAML element is touched, since it creates them.
            InitializeComponent();
        }
    }
}
