/*
 * Two constructors for the page each build the XAML controls, then the code-built ones, then bind
 * a view model made from either a week and first day or a single date.
 */
using MelroNex.Models;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class GestionePrenotazioni : ContentPage
    {
        #region constructors

        public GestionePrenotazioni(Helpers.WeekDays week, DateTime firstDay)
        {
            InitializeComponent();
            InitializeComponentDaCodice();

            // Set last, once both sets of controls exist, so they all inherit this view model.
            BindingContext = new ViewModels.GestionePrenotazioniViewModel(week, firstDay);
        }

        public GestionePrenotazioni(DateTime date)
        {
            InitializeComponent();
            InitializeComponentDaCodice();

            BindingContext = new ViewModels.GestionePrenotazioniViewModel(date);
        }

        #endregion
    }
}
