using System;

namespace MelroNex.Models
{
    /// <summary>
    /// One of the client's bookings as the server lists it (ListaPrenotazioni): when, what, where.
    /// </summary>
    public class PrenotazioneInChiaro
    {
        public int ID { get; set; }

        /// <summary>The package the booking belongs to; 0 for a booking on its own.</summary>
        public int ID_Pacchetto { get; set; }

        /// <summary>The shop does not let the client cancel it from the app.</summary>
        public bool Locked { get; set; }

        public bool IsPersonalizzata { get; set; }
        public DateTimeOffset DataOra { get; set; }
        public string Immagine { get; set; }
        public string Prestazione { get; set; }
        public string Note { get; set; }
        public string Postazione { get; set; }
    }
}
