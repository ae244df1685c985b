using MelroNex.ViewModels;
using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class SceltaBarbiere : ContentPage
    {
        public SceltaBarbiere()
        {
            InitializeComponent();


        }

        protected override bool OnBackButtonPressed()
        {

            var viemodel = BindingContext as SceltaBarbiereViewModel;

            viemodel.LogOut();

            // Returning true stops Xamarin.Forms from also popping this page after logout.
            return true;
        }




    }
}
