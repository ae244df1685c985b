/*
 * Holds one step of the booking's step bar as bindable values, so a page that edits a step in the
 * list passed between pages redraws the bar in place. DateRangeViewModel writes Descrizione and
 * Opacity this way.
 */
using Prism.Mvvm;
using Xamarin.Forms;

namespace MelroNex.Models
{
    /// <summary>
    /// One step of the booking's step bar: the choice made there (Descrizione), and how it is drawn.
    /// </summary>
    public class Step : BindableBase
    {
        private string _descrizione;
        private Color _colore;
        private float _opacity;
        private bool _isActive;
        private double _widthRequestStep;
        private Color _colorBackground;

        public string Descrizione { get => _descrizione; set => SetProperty(ref _descrizione, value); }
        public Color Colore { get => _colore; set => SetProperty(ref _colore, value); }
        /// <summary>
        /// Set to 1 once the step's choice is made (DateRangeViewModel.DoAction), which draws the
        /// step fully opaque.
        /// </summary>
        public float Opacity { get => _opacity; set => SetProperty(ref _opacity, value); }
        public bool IsActive { get => _isActive; set => SetProperty(ref _isActive, value); }
        public double WidthRequestStep { get => _widthRequestStep; set => SetProperty(ref _widthRequestStep, value); }
        public Color ColorBackground { get => _colorBackground; set => SetProperty(ref _colorBackground, value); }
    }
}
