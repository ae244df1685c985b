/*
 * Edits who receives ordered goods (name, address, town, postcode and province) and how they are
 * paid, reading and saving them through CarrelloViewModel.Chiama. Initialize records whether a
 * "Conferma" parameter came and starts Leggi, which fills the fields and marks the saved payment
 * way. Salva requires every field and one marked way, sends them, and on an "OK" reply either
 * opens FineOrdine with the payment ID or confirms the save and goes back. The IsActive flags in
 * ListaPagamentoMerce are both what the page shows and the selection that Salva reads.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MelroNex.Models;
using MelroNex.Resources;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// Who receives the goods ordered and how they are paid, kept on the server. Opened from the
    /// cart (Conferma), saving it places the order.
    /// </summary>
    public class ProfiloDestinatarioViewModel : BindableBase, IInitialize
    {
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand SaveCommand => new DelegateCommand(Salva);
        public DelegateCommand AboutCommand => new DelegateCommand(async () => await Application.Current.MainPage.DisplayAlert(AppResources.DestinatarioMerce, AppResources.CampiVuoitiSeDestinatarioCorrispondeAOrdinante, AppResources.AlertOK));
        /// <summary>
        /// Created once and cached. It marks the tapped way by its ID within ListaPagamentoMerce.
        /// </summary>
        public DelegateCommand<Ordinamento> SelectPagamentoMerceCommand => _selectPagamentoMerceCommand ?? (_selectPagamentoMerceCommand = new DelegateCommand<Ordinamento>(p => ScegliPagamento(ListaPagamentoMerce, p.ID)));
        private DelegateCommand<Ordinamento> _selectPagamentoMerceCommand;

        private readonly INavigationService _navigationService;
        private string _destinatario;
        private string _destinatarioIndirizzo;
        private string _destinatarioComune;
        private string _destinatarioCAP;
        private string _destinatarioProvincia;
        private bool _isVisibleConferma;
        private bool _isWaiting;

        public string Destinatario { get => _destinatario; set => SetProperty(ref _destinatario, value); }
        public string DestinatarioIndirizzo { get => _destinatarioIndirizzo; set => SetProperty(ref _destinatarioIndirizzo, value); }
        public string DestinatarioComune { get => _destinatarioComune; set => SetProperty(ref _destinatarioComune, value); }
        public string DestinatarioCAP { get => _destinatarioCAP; set => SetProperty(ref _destinatarioCAP, value); }
        public string DestinatarioProvincia { get => _destinatarioProvincia; set => SetProperty(ref _destinatarioProvincia, value); }
        public bool IsVisibleConferma { get => _isVisibleConferma; set => SetProperty(ref _isVisibleConferma, value); }
        public bool IsWaiting { get => _isWaiting; set => SetProperty(ref _isWaiting, value); }
        /// <summary>
        /// Built once per instance with no way marked, so Salva refuses to save until the user or
        /// Leggi marks one.
        /// </summary>
        public ObservableCollection<Ordinamento> ListaPagamentoMerce { get; } = CreaListaPagamenti();

        public ProfiloDestinatarioViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// The ways goods are paid: 1 at the shop, 2 PayPal; none chosen yet.
        /// </summary>
        public static ObservableCollection<Ordinamento> CreaListaPagamenti()
        {
            var lista = new ObservableCollection<Ordinamento>
            {
                new Ordinamento { ID = 1, NProg = 1, Descrizione = AppResources.PagaInNegozio },
                new Ordinamento { ID = 2, NProg = 2, Descrizione = AppResources.PagaConPayPal },
            };
            // ID 0 matches neither entry, so both start unmarked.
            ScegliPagamento(lista, 0);
            return lista;
        }

        /// <summary>
        /// Marks the way with that ID as the chosen one (dot, full opacity), the others not.
        /// </summary>
        public static void ScegliPagamento(IEnumerable<Ordinamento> lista, int id)
        {
            // Every entry is rewritten, so with the distinct IDs above at most one stays active,
            // and an ID that matches none clears them all.
            foreach (var p in lista)
            {
                p.IsActive = p.ID == id;
                p.ColorePeriodo = p.IsActive ? (Color)Application.Current.Resources["PrimaryColor"] : (Color)Application.Current.Resources["ColoreTesto"];
                p.ColoreSfera = p.IsActive ? (Color)Application.Current.Resources["PrimaryColor"] : Color.Transparent;
                p.Opacity = p.IsActive ? 1.0 : 0.5;
            }
        }

        /// <summary>
        /// Runs unawaited from Initialize, so the fields fill in when the reply arrives. A null or
        /// empty reply leaves them as they were.
        /// </summary>
        private async void Leggi()
        {
            IsWaiting = true;
            var risultato = await CarrelloViewModel.Chiama("LeggiDestinatario", new Dictionary<string, string> { { "id_cliente", App.ID_Cliente.ToString() } });
            try
            {
                // Only JSON parse errors are caught here; the catch logs them, and the fields then
                // stay as they were.
                var d = string.IsNullOrEmpty(risultato) ? null : JsonConvert.DeserializeObject<JObject>(risultato);
                if (d != null)
                {
                    Destinatario = (string)d["Destinatario"];
                    DestinatarioIndirizzo = (string)d["DestinatarioIndirizzo"];
                    DestinatarioComune = (string)d["DestinatarioComune"];
                    DestinatarioCAP = (string)d["DestinatarioCAP"];
                    DestinatarioProvincia = (string)d["DestinatarioProvincia"];
                    ScegliPagamento(ListaPagamentoMerce, (int)d["Pagamento"]);
                }
            }
            catch (JsonException)
            {
                Analytics.TrackEvent("ProfiloDestinatario | Leggi | KO");
            }
            // A way chosen before ordering (the suggested article) comes before the saved one.
            if (IsVisibleConferma && CarrelloViewModel.Pagamento > 0)
                ScegliPagamento(ListaPagamentoMerce, CarrelloViewModel.Pagamento);
            IsWaiting = false;
        }

        private async void Salva()
        {
            // The marked way, or null when none is marked.
            var pagamento = ListaPagamentoMerce.FirstOrDefault(p => p.IsActive);
            // Whitespace-only counts as empty, so a postcode of " " is rejected just like a
            // missing one.
            if (new[] { Destinatario, DestinatarioIndirizzo, DestinatarioComune, DestinatarioCAP, DestinatarioProvincia }.Any(string.IsNullOrWhiteSpace) || pagamento == null)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.DestinatarioMerce, AppResources.CampiObbligatori, AppResources.AlertOK);
                return;
            }
            IsWaiting = true;
            // Chiama returns the reply as text. The way is sent by its ID as a string, "1" or "2".
            var risultato = await CarrelloViewModel.Chiama("SalvaDestinatario", new Dictionary<string, string>
            {
                { "id_cliente", App.ID_Cliente.ToString() },
                { "destinatario", Destinatario },
                { "indirizzo", DestinatarioIndirizzo },
                { "comune", DestinatarioComune },
                { "cap", DestinatarioCAP },
                { "provincia", DestinatarioProvincia },
                { "pagamento", pagamento.ID.ToString() },
            });
            IsWaiting = false;
            Analytics.TrackEvent("ProfiloDestinatario | Salva | " + risultato);
            // Anything other than exactly "OK" counts as failure. An empty reply shows the
            // internet message; any other reply is shown as the server's own text.
            if (risultato != "OK")
                await Application.Current.MainPage.DisplayAlert(AppResources.DestinatarioMerce, string.IsNullOrEmpty(risultato) ? AppResources.AlertMsgInternet : risultato, AppResources.AlertOK);
            else if (IsVisibleConferma)
                await _navigationService.NavigateAsync("FineOrdine", new NavigationParameters { { "Pagamento", pagamento.ID } });
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.DestinatarioMerce, AppResources.DestinatarioSalvato, AppResources.AlertOK);
                GoBack();
            }
        }

        public async void GoBack()
        {
            await _navigationService.GoBackAsync();
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Only the presence of the "Conferma" key matters, not its value.
            IsVisibleConferma = parameters.ContainsKey("Conferma");
            Leggi();
        }
    }
}
