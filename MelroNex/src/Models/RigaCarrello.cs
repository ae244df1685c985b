using Prism.Mvvm;

namespace MelroNex.Models
{
    /// <summary>
    /// A line of the cart: an article, its price (the offer price when on sale) and how many.
    /// </summary>
    public class RigaCarrello : BindableBase
    {
        private int _quantita;

        public int ID { get; set; }
        public string Descrizione { get; set; }
        public string Immagine { get; set; }
        public decimal Prezzo { get; set; }
        public int Quantita { get => _quantita; set { SetProperty(ref _quantita, value); RaisePropertyChanged(nameof(Importo)); } }
        public decimal Importo => Prezzo * Quantita;
    }
}
