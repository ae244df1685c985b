/*
 * Ends a checkout. InitializeAsync reads the payment method and either sends the order at once or,
 * for method 2, loads a self-submitting PayPal form into the WebView. OnNavigating watches the
 * WebView's URLs: the return to ok.html sends the order as paid, while ko.html only shows an
 * alert. InviaOrdine posts the cart's lines through CarrelloViewModel.Chiama and empties the
 * shared cart only on an answer starting with "OK". Close makes a fresh MainPage the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MelroNex.Helpers;
using MelroNex.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// Places the cart's order (to the recipient saved, paid as chosen) and shows how it went: the
    /// server stores it and emails the confirmation. Goods paid by PayPal are paid first, in the
    /// page's WebView: an order not paid is not placed.
    /// </summary>
    public class FineOrdineViewModel : BindableBase, IInitializeAsync
    {
        public DelegateCommand CloseCommand => new DelegateCommand(DoClose);
        public DelegateCommand<WebNavigatingEventArgs> NavigatingCommand => new DelegateCommand<WebNavigatingEventArgs>(OnNavigating);

        private readonly INavigationService _navigationService;
        private int _pagamento;
        private bool _emailSent;
        private bool _isVisibleWebView;

        public bool EmailSent { get => _emailSent; set => SetProperty(ref _emailSent, value); }
        public bool IsVisibleWebView { get => _isVisibleWebView; set => SetProperty(ref _isVisibleWebView, value); }
        /// <summary>
        /// One instance for the page's lifetime; PagaConPayPal only changes its Html, so the
        /// WebView keeps the same source.
        /// </summary>
        public HtmlWebViewSource TestoHtmlWebViewSource { get; } = new HtmlWebViewSource { Html = "" };

        public FineOrdineViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // A missing "Pagamento" reads as 0 and takes the path without PayPal.
            _pagamento = parameters.GetValue<int>("Pagamento");
            // 2 is the only value that goes through PayPal; any other sends the order at once with
            // pagato false.
            if (_pagamento == 2)
                await PagaConPayPal();
            else
                await InviaOrdine(false);
        }

        /// <summary>
        /// PayPal's checkout for the cart's total, in the WebView; it comes back to ok.html or ko.html.
        /// </summary>
        private async Task PagaConPayPal()
        {
            // The sum of the cart's line amounts: lines of 12.50 and 7.00 give 19.50.
            decimal importo = CarrelloViewModel.Righe.Sum(r => r.Importo);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<form action=\"https://www.paypal.com/cgi-bin/webscr\" method=\"post\" target=\"_top\" id=\"FormPayPal\" hidden>");
            sb.AppendLine("<input type=\"hidden\" name=\"cmd\" value=\"_xclick\">");
            sb.AppendLine("<input type=\"hidden\" name=\"business\" value=\"" + await LeggiInformazioniMancanti.LeggiPayPalBusinessBarbiere() + "\">");
            sb.AppendLine("<input type=\"hidden\" name=\"lc\" value=\"IT\" >");
            sb.AppendLine("<input type=\"hidden\" name=\"item_name\" value=\"Ordine\" > ");
            // Built from the current time as 12-hour hours, minutes, then day, month and year
            // digits, so 3:45 in the afternoon starts with "0345".
            sb.AppendLine("<input type=\"hidden\" name=\"item_number\" value=\"" + DateTime.Now.ToString("hhmmddMMyyyy") + "\" > ");
            // Always two decimals with no grouping, and a comma turned into a dot: 19.5 gives
            // "19.50" even where the culture writes "19,50".
            sb.AppendLine("<input type=\"hidden\" name=\"amount\" value=\"" + importo.ToString("###0.00").Replace(",", ".") + "\" > ");
            sb.AppendLine("<input type=\"hidden\" name=\"currency_code\" value=\"EUR\" > ");
            sb.AppendLine("<input type=\"hidden\" name=\"no_note\" value=\"1\" > ");
            sb.AppendLine("<input type=\"hidden\" name=\"rm\" value=\"1\" > ");
            // These two return URLs are the ones OnNavigating looks for; they must match its
            // prefixes.
            sb.AppendLine("<input type=\"hidden\" name=\"return\" value=\"http://www.payment-return.example/ok.html\" > ");
            sb.AppendLine("<input type=\"hidden\" name=\"cancel_return\" value=\"http://www.payment-return.example/ko.html\">");
            sb.AppendLine("</form>");
            sb.AppendLine("<script>");
            // Submits the form as soon as the document is parsed, so the user lands directly on
            // PayPal's page.
            sb.AppendLine("document.addEventListener(\"DOMContentLoaded\", function() {");
            sb.AppendLine("document.getElementById(\"FormPayPal\").submit();");
            sb.AppendLine("});");
            sb.AppendLine("</script>");
            TestoHtmlWebViewSource.Html = sb.ToString();
            IsVisibleWebView = true;
        }

        /// <summary>
        /// Any URL other than the two return pages passes without action.
        /// </summary>
        private async void OnNavigating(WebNavigatingEventArgs e)
        {
            // StartsWith lets a query string after ok.html still match.
            if (e.Url.StartsWith("http://www.payment-return.example/ok.html"))
            {
                IsVisibleWebView = false;
                // Only this return sends the order with pagato true.
                await InviaOrdine(true);
            }
            else if (e.Url.StartsWith("http://www.payment-return.example/ko.html"))
            {
                IsVisibleWebView = false;
                Analytics.TrackEvent("FineOrdine | PayPal | KO");
                // After a failed payment no order is sent and the cart is left as it was.
                await Application.Current.MainPage.DisplayAlert(AppResources.PagamentoOrdine, AppResources.PagamentoNonRiuscito, AppResources.AlertOK);
            }
        }

        private async Task InviaOrdine(bool pagato)
        {
            // The lines go as "ID:Quantita" pairs joined by "|", so two lines give "12:1|15:3".
            // pagato is sent as "True" or "False", from bool.ToString().
            var risultato = await CarrelloViewModel.Chiama("InviaOrdine", new Dictionary<string, string>
            {
                { "id_cliente", App.ID_Cliente.ToString() },
                { "id_barbiere", App.ID_Barbiere.ToString() },
                { "pagamento", _pagamento.ToString() },
                { "pagato", pagato.ToString() },
                { "righe", string.Join("|", CarrelloViewModel.Righe.Select(r => r.ID + ":" + r.Quantita)) },
            });
            Analytics.TrackEvent("FineOrdine | InviaOrdine | " + risultato);
            // Only a reply starting with "OK" counts as success; it also drives the page's
            // confirmation state.
            EmailSent = risultato.StartsWith("OK");
            if (EmailSent)
            {
                // Cleared only on success, so a failed send keeps the cart for another try.
                CarrelloViewModel.Righe.Clear();
                CarrelloViewModel.Pagamento = 0;
            }
        }

        public async void DoClose()
        {
            // The leading slash makes MainPage the new root, which drops the checkout pages from
            // the stack.
            await _navigationService.NavigateAsync("/MainPage");
        }
    }
}
