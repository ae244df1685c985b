/*
 * Checks that the client may book, builds the navigation parameters, then picks the first booking
 * page from the shop's booking order. That order is fetched once and cached in App. Only the order
 * CHCOQUOR goes through a station choice, whose list is also cached in App and copied for the
 * page.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MelroNex.Models;
using Prism.Navigation;

namespace MelroNex.Helpers
{
    /// <summary>
    /// The start of a booking for the logged-in client, from the home page, its menu and my
    /// bookings (periodica: the recurring booking, from the menu): the first step of the shop's order; false (nothing opens) when the shop takes no
    /// bookings from this client.
    /// </summary>
    public static class NuovaPrenotazione
    {
        public static async Task<bool> Inizia(INavigationService navigationService, bool periodica = false)
        {
            // Any answer but true stops here, before a parameter is built or a page opens.
            if (await LeggiInformazioniMancanti.PossoPrenotare() != true)
                return false;

                var navigationParameters = new NavigationParameters();
                navigationParameters.Add("ID_ClienteCheStaPrenotando", App.ID_Cliente);
                navigationParameters.Add("Nome_ClienteCheStaPrenotando", App.NomeCliente);
                navigationParameters.Add("Periodica", periodica);


                // Fetched only while empty; later calls reuse the App value.
                if (string.IsNullOrEmpty(App.OrdinePrenotazione))
                {
                    App.OrdinePrenotazione = await LeggiInformazioniMancanti.LeggiOrdinePrenotazione();
                }


                // Any other value, null included, opens Prenota with just the three client
                // parameters.
                if (App.OrdinePrenotazione == "CHCOQUOR")
                {
                    // A null or empty cached list is rebuilt; a filled one is reused.
                    if (App.ElencoPostazioni == null)
                    {
                        App.ElencoPostazioni = await LeggiInformazioniMancanti.CreaListaPostazioni();
                    }
                    else if (App.ElencoPostazioni.Count == 0)
                    {
                        App.ElencoPostazioni = await LeggiInformazioniMancanti.CreaListaPostazioni();
                    }

                    // A new collection is made for each navigation, so the page adding or removing
                    // entries leaves App.ElencoPostazioni as it is.
                    ObservableCollection<Postazione> elencoPostazioni = new ObservableCollection<Postazione>();

                    foreach (Postazione p in App.ElencoPostazioni)
                    {
                        elencoPostazioni.Add(p);
                    }
                    navigationParameters.Add("elencoPP", elencoPostazioni);


                    // Read on every call, not cached. A false result leads to
                    // PrenotaSceltaPostazione with SceltaPostazione set to true.
                    bool sceltaconfoto = await LeggiInformazioniMancanti.LeggiSceltaPostazioneConFotoBarbiere();
                    if (sceltaconfoto == true)
                    {
                        navigationParameters.Add("SceltaPostazioneConFoto", sceltaconfoto);

                        await navigationService.NavigateAsync("PrenotaSceltaPostazioneConFoto", navigationParameters);

                    }
                    else
                    {
                        navigationParameters.Add("SceltaPostazione", true);

                        await navigationService.NavigateAsync("PrenotaSceltaPostazione", navigationParameters);
                    }


                }
                else
                {
                    await navigationService.NavigateAsync("Prenota", navigationParameters);
                }
                // True once the chosen page's navigation has been awaited.
                return true;
        }
    }
}
