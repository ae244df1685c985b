using System;
using Prism.Mvvm;
using Xamarin.Forms;

namespace MelroNex.Models
{
    /// <summary>
    /// A station (chair or barber) of the shop; ID 0 is "any". The day lists of the booking use it
    /// too: a day is a Postazione with its Giorno.
    /// </summary>
    public class Postazione : BindableBase
    {
        private Color _coloreSfera;
        private Color _coloreDescrizione;
        private float _opacity;
        private bool _isActive;
        private bool _isVisibleGiorno;
        private bool _isVisibleActivityIndicator;
        private string _foto;

        public int ID { get; set; }
        public string Descrizione { get; set; }
        public string Colore { get; set; }
        public DateTime Giorno { get; set; }
        public string Foto { get => _foto; set => SetProperty(ref _foto, value); }
        public bool IsVisibleActivityIndicator { get => _isVisibleActivityIndicator; set => SetProperty(ref _isVisibleActivityIndicator, value); }
        public Color ColoreSfera { get => _coloreSfera; set => SetProperty(ref _coloreSfera, value); }
        public Color ColoreDescrizione { get => _coloreDescrizione; set => SetProperty(ref _coloreDescrizione, value); }
        public float Opacity { get => _opacity; set => SetProperty(ref _opacity, value); }
        public bool IsActive { get => _isActive; set => SetProperty(ref _isActive, value); }
        public bool IsVisibleGiorno { get => _isVisibleGiorno; set => SetProperty(ref _isVisibleGiorno, value); }
    }
}
