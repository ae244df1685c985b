/*
 * Drives the app through a login and the QR code that joins a shop, using scripted screen
 * commands, then checks what App keeps afterwards. Each test makes a new phone with Telefono.Nuovo
 * and sets App.ID_Barbiere to 0, so any shop id seen at the end must come from the scan. A Rete
 * block makes one named server call fail, only for the span of its using scope.
 */
using Xunit;

namespace MelroNex.Tests
{
    /// <summary>
    /// Joining a shop after the login, against the shop's server stand-in.
    /// </summary>
    public class NegozioTests
    {
        /// <summary>
        /// The commands that type into the login's third and fourth fields. Every test sends them
        /// first, then tap 5, tap 1 and a sì answer to reach the scanner.
        /// </summary>
        const string Luca = "type 3 3203456789";
        const string PinLuca = "type 4 246801";

        [Fact]
        public void InquadraIlCodiceQRDelNegozio()
        {
            Telefono.Nuovo();
            App.ID_Barbiere = 0;
            // A scan of plain text comes before the valid code, and the asserts check that the
            // later scan still joins shop 1 and stores the scanned GUID.
            string schermo = Telefono.Usa(Luca, PinLuca, "tap 5", "tap 1", "sì", "scan ciao", "scan f7185c04-832c-42b3-b96f-b10679b984f2");

            Assert.Contains("== ScansionaSubito (ScansionaSubitoViewModel) ==", schermo);
            Assert.Contains("== ScannerPage (ScannerPageViewModel) ==", schermo);
            Assert.Equal(1, App.ID_Barbiere);
            Assert.Equal("f7185c04-832c-42b3-b96f-b10679b984f2", App.GUID_Barbiere);
            Assert.True(App.ID_Cliente > 0);
        }

        [Fact]
        public void LaReteCadeMentreSiUnisceAlNegozio()
        {
            // The connection drops once: the call is tried again and the client joins the shop.
            Telefono.Nuovo();
            App.ID_Barbiere = 0;
            // The dropped connection lasts only for this using block. The wait gives the retried
            // call time to finish before the id is read.
            using (new Rete("AssociaClienteConQRCode", Rete.Caduta))
                Telefono.Usa(Luca, PinLuca, "tap 5", "tap 1", "sì", "scan f7185c04-832c-42b3-b96f-b10679b984f2", "wait 3000");
            Assert.Equal(1, App.ID_Barbiere);

            // A timeout is told, and the scanner reads the code again.
            Telefono.Nuovo();
            App.ID_Barbiere = 0;
            string schermo;
            using (new Rete("AssociaClienteConQRCode", Rete.Scaduta))
                schermo = Telefono.Usa(Luca, PinLuca, "tap 5", "tap 1", "sì", "scan f7185c04-832c-42b3-b96f-b10679b984f2", "ok", "scan f7185c04-832c-42b3-b96f-b10679b984f2");
            Assert.Contains("!! ALERT Codice QR: Il server non risponde. Riprova più tardi. [OK]", schermo);
            Assert.Equal(1, App.ID_Barbiere);
        }

        [Fact]
        public void CodiceQRSconosciuto()
        {
            Telefono.Nuovo();
            App.ID_Barbiere = 0;
            string schermo = Telefono.Usa(Luca, PinLuca, "tap 5", "tap 1", "sì", "scan 00000000-0000-0000-0000-000000000000", "ok");

            Assert.Contains("!! ALERT Codice QR: Codice QR non valido", schermo);
            Assert.Equal(0, App.ID_Barbiere);
        }
    }
}
