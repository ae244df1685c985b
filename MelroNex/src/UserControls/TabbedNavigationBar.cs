/*
 * Keeps four numbered commands, each shown as an image and a stack layout, usable only once per
 * bar instance. The constructor enables all eight controls, and tapping either control of a pair
 * disables both, so the partner cannot fire afterwards. Nothing in this class turns a pair back
 * on, so only a new bar resets them.
 */
#pragma warning disable 1591

namespace MelroNex.UserControls {
    
    
    public partial class TabbedNavigationBar : global::Xamarin.Forms.Grid {
        
        public TabbedNavigationBar() {
            // Must run before the lines below, since in Xamarin.Forms it builds the layout and
            // assigns the named controls they set; before it those references are null.
            this.InitializeComponent();
            ImageCommand1IsEnabled.IsEnabled = true;
            ImageCommand2IsEnabled.IsEnabled = true;
            ImageCommand3IsEnabled.IsEnabled = true;
            ImageCommand4IsEnabled.IsEnabled = true;
            StackLayoutCommand1IsEnabled.IsEnabled = true;
            StackLayoutCommand2IsEnabled.IsEnabled = true;
            StackLayoutCommand3IsEnabled.IsEnabled = true;
            StackLayoutCommand4IsEnabled.IsEnabled = true;
        }
        
        /// <summary>
        /// Disables the image and then its stack layout, and the pair stays off for the life of
        /// this instance.
        /// </summary>
        private void ImageCommand1IsEnabled_Tapped(object sender, System.EventArgs e) {
            ImageCommand1IsEnabled.IsEnabled = false;
            StackLayoutCommand1IsEnabled.IsEnabled = false;
        }
        
        private void ImageCommand2IsEnabled_Tapped(object sender, System.EventArgs e) {
            ImageCommand2IsEnabled.IsEnabled = false;
            StackLayoutCommand2IsEnabled.IsEnabled = false;
        }
        
        private void ImageCommand3IsEnabled_Tapped(object sender, System.EventArgs e) {
            ImageCommand3IsEnabled.IsEnabled = false;
            StackLayoutCommand3IsEnabled.IsEnabled = false;
        }
        
        private void ImageCommand4IsEnabled_Tapped(object sender, System.EventArgs e) {
            ImageCommand4IsEnabled.IsEnabled = false;
            StackLayoutCommand4IsEnabled.IsEnabled = false;
        }
        
        /// <summary>
        /// Mirrors the image handler for the same number in reverse order, so command 1 ends
        /// disabled whichever of its two controls is tapped.
        /// </summary>
        private void StackLayoutCommand1IsEnabled_Tapped(object sender, System.EventArgs e) {
            StackLayoutCommand1IsEnabled.IsEnabled = false;
            ImageCommand1IsEnabled.IsEnabled = false;
        }
        
        private void StackLayoutCommand2IsEnabled_Tapped(object sender, System.EventArgs e) {
            StackLayoutCommand2IsEnabled.IsEnabled = false;
            ImageCommand2IsEnabled.IsEnabled = false;
        }
        
        private void StackLayoutCommand3IsEnabled_Tapped(object sender, System.EventArgs e) {
            StackLayoutCommand3IsEnabled.IsEnabled = false;
            ImageCommand3IsEnabled.IsEnabled = false;
        }
        
        private void StackLayoutCommand4IsEnabled_Tapped(object sender, System.EventArgs e) {
            StackLayoutCommand4IsEnabled.IsEnabled = false;
            ImageCommand4IsEnabled.IsEnabled = false;
        }
    }
}
#pragma warning restore 1591
