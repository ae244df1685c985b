using MelroNex.Models;
using Prism.Navigation;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;

namespace MelroNex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DettaglioDocumento : ContentPage
	{
	}
}
