using System.Threading.Tasks;
using MelroNex.Helpers;
using Xunit;

namespace MelroNex.Tests
{
    /// <summary>
    /// "Le mie prenotazioni" (the home page's first tile), against the shop's server stand-in:
    /// each test has its own seeded client (stubs/backend/README.md).
    /// </summary>
    public class PrenotazioniTests
    {
        /// <summary>A phone where the client (neutral id, registration id) is logged in at the shop.</summary>
        static async Task Accedi(int idClienteNeutro, int idCliente, int idBarbiere)
        {
            Telefono.Nuovo();
            await ScriviLeggiDatiLocali.ScriviID_ClienteNeutro(idClienteNeutro);
            await ScriviLeggiDatiLocali.ScriviID_Cliente(idCliente);
            await ScriviLeggiDatiLocali.ScriviID_Barbiere(idBarbiere);
        }

        [Fact]
        public async Task VedoLePrenotazioniFuture()
        {
            await Accedi(80, 800, 1);

            string schermo = Telefono.Usa("tap 3");

            Assert.Contains("== GestionePrenotazioni (GestionePrenotazioniViewModel) ==", schermo);
            Assert.Contains("11:00 | Taglio uomo | Poltrona di Sara", schermo);
            Assert.Contains("15:00 | Barba | Sfumatura alta | Poltrona di Sara", schermo);
            Assert.DoesNotContain("Taglio e barba", schermo);
            Assert.Contains("Cancella tutte le prenotazioni", schermo);
        }
    }
}
