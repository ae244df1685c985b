// Stands in for Syncfusion.XForms.Buttons.SfButton: a plain Xamarin.Forms Button.
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfButton : Button
    {
        /// <summary>
        /// Only stored: this stub draws no shadow.
        /// </summary>
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(
            nameof(HasShadow), typeof(bool), typeof(SfButton), false);

        public bool HasShadow
        {
            get => (bool)GetValue(HasShadowProperty);
            set => SetValue(HasShadowProperty, value);
        }
    }
}
