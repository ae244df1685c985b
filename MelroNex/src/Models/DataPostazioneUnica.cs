using System.Collections.ObjectModel;

namespace MelroNex.Models
{
    /// <summary>
    /// One station on one day in PrenotaQuando4's list: its name, the day, its free slots, and which of
    /// slots / "notify me if it frees up" / "not available" shows.
    /// </summary>
    public class DataPostazioneUnica
    {
        public string NomePostazione { get; set; }
        public string DataDescrizione { get; set; }
        public ObservableCollection<FasciaConNPostazioni> DataListaDisponibili { get; set; }
        public bool IsVisibleDataScrollView { get; set; }
        public bool IsVisibleSeSiLibera { get; set; }
        public bool IsVisibleNoDisponibilita { get; set; }
    }
}
