/*
 * Xamarin.Forms page code-behind that loads its XAML layout and handles binding-context changes.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class PrenotaQuando : ContentPage
    {
        public PrenotaQuando()
        {
            // Any context that is not a PrenotaQuando5ViewModel makes the cast throw, and the
            // catch ignores it.
            BindingContextChanged += (s, e) => { try { BindingContext = ((PrenotaQuando5ViewModel)this.BindingContext); } catch { return; } };
            InitializeComponent();            
        }
    }
}
