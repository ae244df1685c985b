/*
 * Routes the page's back button and chip-group selection to its PopUpSeSiLiberaViewModel binding
 * context. Selecting the chip whose Descrizione equals AppResources.Tutte adds every item of
 * ListaDaVisualizzare to Selected, and the confirm button is shown only while Selected is
 * non-empty.
 */
using System;
using System.Linq;
using MelroNex.Models;
using MelroNex.Resources;
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpSeSiLibera : ContentPage
    {
        public PopUpSeSiLibera()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PopUpSeSiLiberaViewModel).OnNavigateBackCommandExecuted();
            // Returning true consumes the back press, so the view model's command handles
            // navigation instead of the default page pop.
            return true;
        }
        private bool IsRunningSelectionChanged { get; set; }
        private void SfChipGroup_SelectionChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            // Re-entry guard: adding to Selected below can raise SelectionChanged again, and
            // nested calls then do nothing.
            if (!IsRunningSelectionChanged)
            {
                IsRunningSelectionChanged = true;
                var viewModel = BindingContext as PopUpSeSiLiberaViewModel;
                if (viewModel.Selected.FirstOrDefault(s => (s.Descrizione == AppResources.Tutte)) != null)
                {
                    foreach (var item in viewModel.ListaDaVisualizzare)
                    {
                        // The Contains check keeps already-selected items from being added twice.
                        if (!viewModel.Selected.Contains(item))
                            viewModel.Selected.Add(item);
                    }
                }
                if (viewModel.Selected.Count > 0)
                {
                    BottoneConferma.IsVisible = true;
                }
                else
                {
                    BottoneConferma.IsVisible = false;
                }
                IsRunningSelectionChanged = false;
            }
        }
    }
}
