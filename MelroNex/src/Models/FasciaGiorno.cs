using Prism.Mvvm;
using Xamarin.Forms;

namespace MelroNex.Models
{
    /// <summary>
    /// A part of the day (from inizio to fine o'clock) that filters the slots of PrenotaOra.
    /// </summary>
    public class FasciaGiorno : BindableBase
    {
        private Color _coloreSfera;
        private Color _colorePeriodo;
        private float _opacity;
        private bool _isActive;

        public string descrizione { get; set; }
        public int inizio { get; set; }
        public int fine { get; set; }
        public Color ColoreSfera { get => _coloreSfera; set => SetProperty(ref _coloreSfera, value); }
        public Color ColorePeriodo { get => _colorePeriodo; set => SetProperty(ref _colorePeriodo, value); }
        public float Opacity { get => _opacity; set => SetProperty(ref _opacity, value); }
        public bool IsActive { get => _isActive; set => SetProperty(ref _isActive, value); }
    }
}
