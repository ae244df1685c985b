using Prism.Mvvm;
using Xamarin.Forms;

namespace MelroNex.Models
{
    /// <summary>
    /// One choice in a row of sort or view choices; the active one shows its dot and colour, which
    /// change in place when another is chosen.
    /// </summary>
    public class Ordinamento : BindableBase
    {
        private bool _isActive;
        private Color _colorePeriodo;
        private Color _coloreSfera;
        private double _opacity;

        public int ID { get; set; }
        public int NProg { get; set; }
        public string Descrizione { get; set; }
        public bool IsActive { get => _isActive; set => SetProperty(ref _isActive, value); }
        public Color ColorePeriodo { get => _colorePeriodo; set => SetProperty(ref _colorePeriodo, value); }
        public Color ColoreSfera { get => _coloreSfera; set => SetProperty(ref _coloreSfera, value); }
        public double Opacity { get => _opacity; set => SetProperty(ref _opacity, value); }

        // The sort choices of the booking's services (Prenota).
        public string NomeOrdinamento { get; set; }
        public double NumeroFont { get; set; }
        public bool BooleanoSelezionato { get; set; }
    }
}
