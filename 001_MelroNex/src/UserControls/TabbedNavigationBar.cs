#pragma warning disable 1591

namespace MelroNex.UserControls {
    
    
    public partial class TabbedNavigationBar : global::Xamarin.Forms.Grid {
        
        /// <summary>
        /// InitializeComponent must run first because it assigns the named icon and caption fields.
        /// Touching them before that would dereference null. All eight elements then start enabled.
        /// </summary>
        public TabbedNavigationBar() {
            this.InitializeComponent();
            ((global::Xamarin.Forms.VisualElement)(this.ImageCommand1IsEnabled)).IsEnabled = true;
            ((global::Xamarin.Forms.VisualElement)(this.ImageCommand2IsEnabled)).IsEnabled = true;
            ((global::Xamarin.Forms.VisualElement)(this.ImageCommand3IsEnabled)).IsEnabled = true;
            ((global::Xamarin.Forms.VisualElement)(this.ImageCommand4IsEnabled)).IsEnabled = true;
            ((global::Xamarin.Forms.VisualElement)(this.StackLayoutCommand1IsEnabled)).IsEnabled = true;
            ((global::Xamarin.Forms.VisualElement)(this.StackLayoutCommand2IsEnabled)).IsEnabled = true;
            ((global::Xamarin.Forms.VisualElement)(this.StackLayoutCommand3IsEnabled)).IsEnabled = true;
            ((global::Xamarin.Forms.VisualElement)(this.StackLayoutCommand4IsEnabled)).IsEnabled = true;
        }
        
        /// <summary>
        /// Tapping tab 1's icon disables both its icon and its caption, so the tab's two halves end
        /// up disabled together.
        /// </summary>
        private void ImageCommand1IsEnabled_Tapped(object sender, System.EventArgs e) {
            ((global::Xamarin.Forms.VisualElement)(this.ImageCommand1IsEnabled)).IsEnabled = false;
            ((global::Xamarin.Forms.VisualElement)(this.StackLayoutCommand1IsEnabled)).IsEnabled = false;
        }
        
        /// <summary>
        /// Same pairing for tab 2's icon.
        /// </summary>
        private void ImageCommand2IsEnabled_Tapped(object sender, System.EventArgs e) {
            ((global::Xamarin.Forms.VisualElement)(this.ImageCommand2IsEnabled)).IsEnabled = false;
            ((global::Xamarin.Forms.VisualElement)(this.StackLayoutCommand2IsEnabled)).IsEnabled = false;
        }
        
        /// <summary>
        /// Same pairing for tab 3. The XAML wires this handler to both tab 3's icon and its
        /// caption.
        /// </summary>
        private void ImageCommand3IsEnabled_Tapped(object sender, System.EventArgs e) {
            ((global::Xamarin.Forms.VisualElement)(this.ImageCommand3IsEnabled)).IsEnabled = false;
            ((global::Xamarin.Forms.VisualElement)(this.StackLayoutCommand3IsEnabled)).IsEnabled = false;
        }
        
        /// <summary>
        /// Same pairing for tab 4's icon.
        /// </summary>
        private void ImageCommand4IsEnabled_Tapped(object sender, System.EventArgs e) {
            ((global::Xamarin.Forms.VisualElement)(this.ImageCommand4IsEnabled)).IsEnabled = false;
            ((global::Xamarin.Forms.VisualElement)(this.StackLayoutCommand4IsEnabled)).IsEnabled = false;
        }
        
        /// <summary>
        /// Caption-side mirror of the icon handler. Either handler leaves tab 1's same pair
        /// disabled.
        /// </summary>
        private void StackLayoutCommand1IsEnabled_Tapped(object sender, System.EventArgs e) {
            ((global::Xamarin.Forms.VisualElement)(this.StackLayoutCommand1IsEnabled)).IsEnabled = false;
            ((global::Xamarin.Forms.VisualElement)(this.ImageCommand1IsEnabled)).IsEnabled = false;
        }
        
        /// <summary>
        /// Caption-side mirror for tab 2.
        /// </summary>
        private void StackLayoutCommand2IsEnabled_Tapped(object sender, System.EventArgs e) {
            ((global::Xamarin.Forms.VisualElement)(this.StackLayoutCommand2IsEnabled)).IsEnabled = false;
            ((global::Xamarin.Forms.VisualElement)(this.ImageCommand2IsEnabled)).IsEnabled = false;
        }
        
        /// <summary>
        /// Caption-side mirror for tab 3.
        /// </summary>
        private void StackLayoutCommand3IsEnabled_Tapped(object sender, System.EventArgs e) {
            ((global::Xamarin.Forms.VisualElement)(this.StackLayoutCommand3IsEnabled)).IsEnabled = false;
            ((global::Xamarin.Forms.VisualElement)(this.ImageCommand3IsEnabled)).IsEnabled = false;
        }
        
        /// <summary>
        /// Caption-side mirror for tab 4.
        /// </summary>
        private void StackLayoutCommand4IsEnabled_Tapped(object sender, System.EventArgs e) {
            ((global::Xamarin.Forms.VisualElement)(this.StackLayoutCommand4IsEnabled)).IsEnabled = false;
            ((global::Xamarin.Forms.VisualElement)(this.ImageCommand4IsEnabled)).IsEnabled = false;
        }
    }
}
#pragma warning restore 1591
