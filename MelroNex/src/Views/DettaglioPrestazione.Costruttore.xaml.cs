/*
 * Constructs the page, loading its controls from the XAML markup.
 */
using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class DettaglioPrestazione : ContentPage
    {
        public DettaglioPrestazione()
        {
            InitializeComponent();
        }
    }
}
