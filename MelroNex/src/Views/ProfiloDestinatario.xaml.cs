/*
 * Code-behind for a Xamarin.Forms page that hands the hardware back button to its view model and
 * builds an option template from a nested class given the page.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class ProfiloDestinatario : ContentPage
    {
        public ProfiloDestinatario()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ProfiloDestinatarioViewModel).GoBack();

            // Returning true marks the press as handled, so only GoBack navigates.
            return true;
        }

        /// <summary>
        /// A way to pay of the strip: the option template of ProfiloDestinatario.PagamentoMerceTemplate.
        /// </summary>
        private object CreaTemplatePagamento() => new PagamentoMerceTemplate { parentValues = new object[] { this } }.LoadDataTemplate();

        private sealed partial class PagamentoMerceTemplate
        {
            /// <summary>
            /// Filled with this page before LoadDataTemplate runs.
            /// </summary>
            internal object[] parentValues;
        }
    }
}
