using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    /// <summary>
    /// View usata per la visualizzazione della pagina ListinoPrestazioni
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListinoPrestazioni : ContentPage
    {
        /// <summary>
        /// Costruttore della view
        /// </summary>
        public ListinoPrestazioni()
        {
            // Builds the XAML layout; Prism's AutowireViewModel setting attaches the
            // ListinoPrestazioniViewModel, so no BindingContext is set here.
            InitializeComponent();
            // The sort choices are drawn by CreaTemplateOrdinamento: a tap runs SelectOrdinamentoCommand.
            BindableLayout.SetItemTemplate(Ordinamenti, CreaTemplateOrdinamento());
        }
    }
}
