/*
 * One test chooses a shop by name from a fresh phone whose position is fixed in Turin. It drives
 * the text screen through the typed and tapped lines, then checks the printed list and the shop
 * choice the app stored.
 */
using System;
using MelroNex.Helpers;
using Xunit;

namespace MelroNex.Tests
{
    /// <summary>
    /// Choosing a shop from the list, against the shop's server stand-in.
    /// </summary>
    public class SceltaBarbiereTests
    {
        [Fact]
        public void CercaEScegliUnSaloneDallElenco()
        {
            // A new empty data folder keeps an earlier test's login or chosen shop from carrying
            // over.
            Telefono.Nuovo();
            // Starting from 0 makes the later check for 2 prove this run made the choice.
            App.ID_Barbiere = 0;
            // The phone is in Turin, a few streets from Salone Gentiluomo.
            Environment.SetEnvironmentVariable("MELRONEX_POSITION", "45.0703,7.6869");
            string schermo;
            try
            {
                schermo = Telefono.Usa("type 3 3203456789", "type 4 246801", "tap 5", "tap 2", "type 4 gentiluomo", "tap 9");
            }
            finally
            {
                // Clearing the position in finally keeps later tests from inheriting it, even if
                // Usa throws.
                Environment.SetEnvironmentVariable("MELRONEX_POSITION", null);
            }

            Assert.Contains("== SceltaBarbiere (SceltaBarbiereViewModel) ==", schermo);
            // The distance shown depends on the position set above.
            Assert.Contains("[9]    • Salone Gentiluomo | Corso Vittorio Emanuele II 112, 10121 Torino | Km 1.3", schermo);
            Assert.Equal(2, App.ID_Barbiere);
            Assert.Equal("893308ec-5276-491e-9d00-83e8eafaf118", App.GUID_Barbiere);
            Assert.True(App.ID_Cliente > 0);
            Assert.Equal("Salone Gentiluomo", Settings.NomeBarbiere);
        }
    }
}
