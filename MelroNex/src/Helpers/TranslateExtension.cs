using System;
using MelroNex.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Helpers
{
    /// <summary>
    /// {h:Translate Key} in XAML: the text of Key in AppResources, or Key itself when it has none.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        public string Text { get; set; }

        /// <summary>
        /// A format for the text, e.g. "{0}:".
        /// </summary>
        public string StringFormat { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding(Binding.SelfPath, BindingMode.OneTime, source: AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? Text, stringFormat: StringFormat);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
