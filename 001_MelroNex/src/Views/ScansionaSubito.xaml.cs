using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class ScansionaSubito
    {
        public ScansionaSubito()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning true swallows hardware back, so users must pick an option.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
    }
}
