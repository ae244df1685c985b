/*
 * Page whose constructor sets the item templates of three XAML lists, and whose back-button
 * handler calls the view model's LogOut instead of navigating back.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class SceltaBarbiere : ContentPage
    {
        public SceltaBarbiere()
        {
            // Must run first, since the list fields are created by the XAML load.
            InitializeComponent();

            ListaCaricamento.ItemTemplate = CreaTemplateCaricamento();
            ListaBarbieri.ItemTemplate = new DataTemplate(() => new BarbiereItemTemplate().LoadDataTemplate());
            // One cell per sort choice; CellaOrdinamento is the last one made.
            BindableLayout.SetItemTemplate(ListaOrdinamento, new DataTemplate(() => CellaOrdinamento = (Grid)CreaCellaPeriodo()));
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as SceltaBarbiereViewModel).LogOut();

            // Returning true marks the back press as handled, so the page is not popped.
            return true;
        }




    }
}
