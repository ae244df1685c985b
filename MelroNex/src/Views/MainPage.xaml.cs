/*
 * Code-behind for a page with a menu list and a set of tappable controls: a booking image, four
 * numbered commands (each an image plus a stack layout), and four box views. The constructor
 * enables all of them. For the images, App.ID_BarbiereAppPersonalizzata picks one of two sets: the
 * custom set when it is above zero, the generic set otherwise. Each tap handler disables the
 * control it is named for. The command handlers also disable the paired image or layout, so a
 * command stays off after its first tap. Only the two popup-close handlers turn everything back
 * on, restoring the constructor's state.
 */
using MelroNex.UserControls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Timers;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        private bool Execute { get; set; }

        private string SplitMsgMarquee { get; set; }

        public MainPage()
        {
            InitializeComponent();
            // The DataTemplate factory runs once for each list item it builds, so every menu item
            // gets its content from a fresh VoceMenuTemplate.
            ListaMenu.ItemTemplate = new DataTemplate(() => new VoceMenuTemplate().LoadDataTemplate());

            Execute = true;

            ImageNuovaPrenotazioneIsEnabled.IsEnabled = true;

            // An ID of 0 or below selects the generic image set, and 1 or above selects the custom
            // set. The set that is not chosen keeps whatever state the XAML gave it. Every later
            // handler re-reads this static value rather than storing the choice, so the handlers
            // assume it does not change while the page is alive.
            if (App.ID_BarbiereAppPersonalizzata > 0)
            {
                ImageCustomCommand1IsEnabled.IsEnabled = true;
                ImageCustomCommand2IsEnabled.IsEnabled = true;
                ImageCustomCommand3IsEnabled.IsEnabled = true;
                ImageCustomCommand4IsEnabled.IsEnabled = true;
            }
            else
            {
                ImageGenericCommand1IsEnabled.IsEnabled = true;
                ImageGenericCommand2IsEnabled.IsEnabled = true;
                ImageGenericCommand3IsEnabled.IsEnabled = true;
                ImageGenericCommand4IsEnabled.IsEnabled = true;
            }
            // The stack layouts and box views are shared by both image sets, so they are enabled
            // outside the branch.
            StackLayoutCommand1IsEnabled.IsEnabled = true;
            StackLayoutCommand2IsEnabled.IsEnabled = true;
            StackLayoutCommand3IsEnabled.IsEnabled = true;
            StackLayoutCommand4IsEnabled.IsEnabled = true;

            BoxViewCmd1.IsEnabled = true;
            BoxViewCmd2.IsEnabled = true;
            BoxViewCmd3.IsEnabled = true;
            BoxViewCmd4.IsEnabled = true;
        }

        protected override void OnAppearing()
        {

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// The booking image is turned off here. Only ClosePopupSocial_Tapped and
        /// ChiudiPopupPremioNonConsegnato_Tapped turn it back on.
        /// </summary>
        private void ImageNuovaPrenotazioneIsEnabled_Tapped(object sender, EventArgs e)
        {
            ImageNuovaPrenotazioneIsEnabled.IsEnabled = false;
        }

        /// <summary>
        /// Turns off command 1 as a pair: whichever image set the ID selects, plus the matching
        /// stack layout. Commands 2 to 4 repeat this with their own number, so a change to the
        /// pairing has to be made in all four.
        /// </summary>
        private void ImageCommand1IsEnabled_Tapped(object sender, EventArgs e)
        {
            if (App.ID_BarbiereAppPersonalizzata > 0)
            {
                ImageCustomCommand1IsEnabled.IsEnabled = false;
            }
            else
            {
                ImageGenericCommand1IsEnabled.IsEnabled = false;
            }
            StackLayoutCommand1IsEnabled.IsEnabled = false;
        }

        private void ImageCommand2IsEnabled_Tapped(object sender, EventArgs e)
        {
            if (App.ID_BarbiereAppPersonalizzata > 0)
            {
                ImageCustomCommand2IsEnabled.IsEnabled = false;
            }
            else
            {
                ImageGenericCommand2IsEnabled.IsEnabled = false;
            }
            StackLayoutCommand2IsEnabled.IsEnabled = false;
        }

        private void ImageCommand3IsEnabled_Tapped(object sender, EventArgs e)
        {
            if (App.ID_BarbiereAppPersonalizzata > 0)
            {
                ImageCustomCommand3IsEnabled.IsEnabled = false;
            }
            else
            {
                ImageGenericCommand3IsEnabled.IsEnabled = false;
            }
            StackLayoutCommand3IsEnabled.IsEnabled = false;
        }

        private void ImageCommand4IsEnabled_Tapped(object sender, EventArgs e)
        {
            if (App.ID_BarbiereAppPersonalizzata > 0)
            {
                ImageCustomCommand4IsEnabled.IsEnabled = false;
            }
            else
            {
                ImageGenericCommand4IsEnabled.IsEnabled = false;
            }
            StackLayoutCommand4IsEnabled.IsEnabled = false;
        }

        /// <summary>
        /// Leaves the same pair disabled as ImageCommand1IsEnabled_Tapped, so a tap on either the
        /// layout or the image has the same effect.
        /// </summary>
        private void StackLayoutCommand1IsEnabled_Tapped(object sender, EventArgs e)
        {
            if (App.ID_BarbiereAppPersonalizzata > 0)
            {
                ImageCustomCommand1IsEnabled.IsEnabled = false;
            }
            else
            {
                ImageGenericCommand1IsEnabled.IsEnabled = false;
            }
            StackLayoutCommand1IsEnabled.IsEnabled = false;
        }

        /// <summary>
        /// Disables the layout before the image, the reverse of command 1. Both writes happen in
        /// the same call, so the final state is the same either way.
        /// </summary>
        private void StackLayoutCommand2IsEnabled_Tapped(object sender, EventArgs e)
        {
            StackLayoutCommand2IsEnabled.IsEnabled = false;

            if (App.ID_BarbiereAppPersonalizzata > 0)
            {
                ImageCustomCommand2IsEnabled.IsEnabled = false;
            }
            else
            {
                ImageGenericCommand2IsEnabled.IsEnabled = false;
            }
        }

        private void StackLayoutCommand3IsEnabled_Tapped(object sender, EventArgs e)
        {
            StackLayoutCommand3IsEnabled.IsEnabled = false;

            if (App.ID_BarbiereAppPersonalizzata > 0)
            {
                ImageCustomCommand3IsEnabled.IsEnabled = false;
            }
            else
            {
                ImageGenericCommand3IsEnabled.IsEnabled = false;
            }
        }

        private void StackLayoutCommand4IsEnabled_Tapped(object sender, EventArgs e)
        {
            StackLayoutCommand4IsEnabled.IsEnabled = false;

            if (App.ID_BarbiereAppPersonalizzata > 0)
            {
                ImageCustomCommand4IsEnabled.IsEnabled = false;
            }
            else
            {
                ImageGenericCommand4IsEnabled.IsEnabled = false;
            }
        }

        /// <summary>
        /// Re-enables everything the constructor enabled, in the same way: the image set chosen by
        /// the ID, all four stack layouts, the booking image and all four box views. If the
        /// constructor gains or loses a control, this handler and
        /// ChiudiPopupPremioNonConsegnato_Tapped have to be changed with it, or the page will not
        /// return to its starting state.
        /// </summary>
        private void ClosePopupSocial_Tapped(object sender, EventArgs e)
        {
            if (App.ID_BarbiereAppPersonalizzata > 0)
            {
                ImageCustomCommand1IsEnabled.IsEnabled = true;
                ImageCustomCommand2IsEnabled.IsEnabled = true;
                ImageCustomCommand3IsEnabled.IsEnabled = true;
                ImageCustomCommand4IsEnabled.IsEnabled = true;
            }
            else
            {
                ImageGenericCommand1IsEnabled.IsEnabled = true;
                ImageGenericCommand2IsEnabled.IsEnabled = true;
                ImageGenericCommand3IsEnabled.IsEnabled = true;
                ImageGenericCommand4IsEnabled.IsEnabled = true;
            }
            StackLayoutCommand1IsEnabled.IsEnabled = true;
            StackLayoutCommand2IsEnabled.IsEnabled = true;
            StackLayoutCommand3IsEnabled.IsEnabled = true;
            StackLayoutCommand4IsEnabled.IsEnabled = true;
            ImageNuovaPrenotazioneIsEnabled.IsEnabled = true;

            BoxViewCmd1.IsEnabled = true;
            BoxViewCmd2.IsEnabled = true;
            BoxViewCmd3.IsEnabled = true;
            BoxViewCmd4.IsEnabled = true;
        }

        /// <summary>
        /// Identical to ClosePopupSocial_Tapped, so closing either popup resets the page to the
        /// same fully enabled state.
        /// </summary>
        private void ChiudiPopupPremioNonConsegnato_Tapped(object sender, EventArgs e)
        {
            if (App.ID_BarbiereAppPersonalizzata > 0)
            {
                ImageCustomCommand1IsEnabled.IsEnabled = true;
                ImageCustomCommand2IsEnabled.IsEnabled = true;
                ImageCustomCommand3IsEnabled.IsEnabled = true;
                ImageCustomCommand4IsEnabled.IsEnabled = true;
            }
            else
            {
                ImageGenericCommand1IsEnabled.IsEnabled = true;
                ImageGenericCommand2IsEnabled.IsEnabled = true;
                ImageGenericCommand3IsEnabled.IsEnabled = true;
                ImageGenericCommand4IsEnabled.IsEnabled = true;
            }
            StackLayoutCommand1IsEnabled.IsEnabled = true;
            StackLayoutCommand2IsEnabled.IsEnabled = true;
            StackLayoutCommand3IsEnabled.IsEnabled = true;
            StackLayoutCommand4IsEnabled.IsEnabled = true;
            ImageNuovaPrenotazioneIsEnabled.IsEnabled = true;

            BoxViewCmd1.IsEnabled = true;
            BoxViewCmd2.IsEnabled = true;
            BoxViewCmd3.IsEnabled = true;
            BoxViewCmd4.IsEnabled = true;
        }

        /// <summary>
        /// Turns off only this box view. The command image and stack layout with the same number
        /// are left as they are, so the box views are tracked apart from the image and layout pairs
        /// and come back only through the popup-close handlers.
        /// </summary>
        private void BoxViewCmd1_Tapped(object sender, EventArgs e)
        {
            BoxViewCmd1.IsEnabled = false;
        }

        private void BoxViewCmd2_Tapped(object sender, EventArgs e)
        {
            BoxViewCmd2.IsEnabled = false;
        }

        private void BoxViewCmd3_Tapped(object sender, EventArgs e)
        {
            BoxViewCmd3.IsEnabled = false;
        }

        private void BoxViewCmd4_Tapped(object sender, EventArgs e)
        {
            BoxViewCmd4.IsEnabled = false;
        }
    }
}
