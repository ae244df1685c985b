/*
 * Builds a control template whose root Frame takes its background, border colour and corner radius
 * from the templated control and hosts a presenter that shows that control's Content.
 */
using MelroNex.ViewModels;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    public partial class MainPage : ContentPage
    {
        private static ControlTemplate CreateButtonTemplate()
        {
            // The factory lambda runs for each control that uses the template, so each one gets
            // its own border and presenter.
            return new ControlTemplate(() =>
            {
                var content = new ContentPresenter
                {
                    StyleId = "PART_Content",
                    BackgroundColor = Color.Transparent
                };
                // TemplateBinding resolves these names against the templated control's properties,
                // so the strings must match those property names.
                content.SetBinding(Element.AutomationIdProperty, new TemplateBinding("AutomationId"));
                content.SetBinding(ContentPresenter.ContentProperty, new TemplateBinding("Content"));

                var border = new Frame
                {
                    StyleId = "PART_Border",
                    Padding = new Thickness(0),
                    HasShadow = false,
                    IsClippedToBounds = true
                };
                border.SetBinding(VisualElement.BackgroundColorProperty, new TemplateBinding("BackgroundColor"));
                border.SetBinding(Frame.BorderColorProperty, new TemplateBinding("BorderColor"));
                border.SetBinding(Frame.CornerRadiusProperty, new TemplateBinding("CornerRadius"));
                border.Content = content;

                // Registering both elements in a scope rooted at the border lets lookups by their
                // PART_ names find them.
                var nameScope = new NameScope();
                NameScope.SetNameScope(border, nameScope);
                ((INameScope)nameScope).RegisterName("PART_Border", border);
                ((INameScope)nameScope).RegisterName("PART_Content", content);

                return border;
            });
        }
    }
}
