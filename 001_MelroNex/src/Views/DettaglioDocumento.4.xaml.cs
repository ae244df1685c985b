using MelroNex.Constants;
using MelroNex.Models;
using MelroNex.Services.ecommerce;
using Prism.Navigation;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.FirebasePushNotification;
using Newtonsoft.Json.Linq;

namespace MelroNex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DettaglioDocumento : ContentPage
	{
	}
}
