using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MelroNex.Models
{
    /// <summary>
    /// A free (or busy) slot of a day (ChiediFascieDisponibili): its start, its text, the availability
    /// ids to book it with; for a package, the ids and half-slot flags of each service.
    /// </summary>
    public class FasciaConNPostazioni
    {
        public string Descrizione { get; set; }
        public TimeSpan Inizio { get; set; }
        public List<int> ID_Disponibilita { get; set; } = new List<int>();
        public bool InizioMezzaFascia { get; set; }
        public bool Attiva { get; set; }
        public List<int> ID_DisponibilitaPacchetto { get; set; }
        public List<bool> InizioMezzaFasciaPacchetto { get; set; }
        public ObservableCollection<Prestazione> ElencoPrestazioni { get; set; }
    }
}
