using Prism.Mvvm;
using Xamarin.Forms;

namespace MelroNex.Models
{
    /// <summary>
    /// One choice of how often a recurring booking repeats: every Valore weeks. The chosen one shows
    /// its dot and its text in the theme's colour.
    /// </summary>
    public class Frequenza : BindableBase
    {
        private Color _coloreSfera;
        private Color _colorePeriodo;

        public int Valore { get; set; }

        public string descrizione { get; set; }

        public double Opacity { get; set; } = 1;

        public Color ColoreSfera
        {
            get => _coloreSfera;
            set => SetProperty(ref _coloreSfera, value);
        }

        public Color ColorePeriodo
        {
            get => _colorePeriodo;
            set => SetProperty(ref _colorePeriodo, value);
        }
    }
}
