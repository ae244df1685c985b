using MelroNex.ViewModels;
using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class PrenotaQuando5 : ContentPage
    {
        /// <summary>
        /// The station and day lists take the tiles built in code, whose taps choose them.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            ListaPostazioni.ItemTemplate = new DataTemplate(LoadDataTemplateCard);
            ListaDate.ItemTemplate = new DataTemplate(new DayTemplate().LoadDataTemplate);
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PrenotaQuando5ViewModel).GoBack();

            // Returning true suppresses the default page pop; GoBack handles navigation instead.
            return true;
        }
    }
}
