/*
 * Builds the item template for one workstation and date cell on the PrenotaQuando4 page. The top
 * two rows bind the workstation name and date text. The third row stacks three overlaid views, and
 * bound flags on the item show or hide each one: a scrollable group of chips for the available
 * entries, a bordered tappable message, and a gray box. Both commands come from the
 * PrenotaQuando5ViewModel found up the ancestor chain, while every other binding reads the item
 * itself.
 */
using System;
using MelroNex.CustomControls;
using MelroNex.Helpers;
using MelroNex.ViewModels;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    public partial class PrenotaQuando4 : ContentPage
    {
        private DataTemplate CreateDataPostazioneTemplate()
        {
            // The factory lambda runs once for each item the list realizes, so every cell gets its
            // own controls and bindings rather than shared instances.
            return new DataTemplate(() =>
            {
                // Two auto-height rows hold the labels, and the star row takes the remaining
                // height for whichever row-2 view is visible.
                var grid = new Grid
                {
                    WidthRequest = 100,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Star }
                    }
                };

                var nomeLabel = new Label
                {
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                nomeLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
                nomeLabel.SetBinding(Label.TextProperty, "NomePostazione");
                // With no Grid.SetRow call, the label stays in the default row 0.
                grid.Children.Add(nomeLabel);

                var dataLabel = new Label
                {
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(dataLabel, 1);
                dataLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
                dataLabel.SetBinding(Label.TextProperty, "DataDescrizione");
                grid.Children.Add(dataLabel);

                var scrollView = new ScrollView { Margin = new Thickness(0) };
                Grid.SetRow(scrollView, 2);
                // This flag and the ones on the border and box decide which of the overlaid row-2
                // views shows; if several are true, later-added children draw on top.
                scrollView.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleDataScrollView");

                // DisplayMemberPath makes each chip show the Descrizione property of an entry in
                // DataListaDisponibili.
                var chipGroup = new CustomChipGroup
                {
                    ChipPadding = new Thickness(0, 10, 0, 0),
                    DisplayMemberPath = "Descrizione",
                    Type = SfChipsType.Action
                };
                chipGroup.SetDynamicResource(SfChipGroup.ChipBackgroundColorProperty, "GrigioMedio");
                // The color is looked up in the page resources first, then in the application
                // resources. If neither has ColoreTesto, the value stays null and the chips keep
                // their default text color.
                if (!Resources.TryGetValue("ColoreTesto", out var coloreTesto))
                    Application.Current?.Resources.TryGetValue("ColoreTesto", out coloreTesto);
                if (coloreTesto is Color chipTextColor)
                    chipGroup.ChipTextColor = chipTextColor;
                // The medium named size is resolved against the chip group itself, so it follows
                // that control's platform defaults.
                chipGroup.ChipTextSize = Device.GetNamedSize(NamedSize.Medium, chipGroup);
                chipGroup.SetValue(CustomChipGroup.CornerRadiusProperty, new Thickness(0));
                // The chip command is bound to the page's view model, found by walking up to the
                // nearest ancestor whose binding context is PrenotaQuando5ViewModel. The chip's
                // own context is only a slot item, which has no ChipsCommand.
                chipGroup.SetBinding(SfChipGroup.CommandProperty, new Binding("ChipsCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PrenotaQuando5ViewModel))));
                chipGroup.SetBinding(SfChipGroup.ItemsSourceProperty, "DataListaDisponibili");
                // A wrapping, centred row FlexLayout lays out the chips in lines within the
                // 100-unit column, and the surrounding scroll view lets a long list scroll inside
                // the star row.
                chipGroup.ChipLayout = new FlexLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    AlignContent = FlexAlignContent.Start,
                    AlignItems = FlexAlignItems.Start,
                    Direction = FlexDirection.Row,
                    JustifyContent = FlexJustify.Center,
                    Wrap = FlexWrap.Wrap
                };
                scrollView.Content = chipGroup;
                grid.Children.Add(scrollView);

                var border = new SfBorder
                {
                    Margin = new Thickness(5),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The border sits in the same row 2 as the scroll view and only shows when
                // IsVisibleSeSiLibera is true.
                Grid.SetRow(border, 2);
                border.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleSeSiLibera");
                border.SetDynamicResource(SfBorder.BorderColorProperty, "PrimaryColor");

                var seSiLiberaLabel = new Label
                {
                    Padding = new Thickness(10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Transparent,
                    FontAttributes = FontAttributes.None,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                seSiLiberaLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
                // Using the extension through IMarkupExtension<BindingBase> makes ProvideValue
                // return a binding, so the label text comes from the translated entry keyed
                // SeSiLibera2 instead of a fixed string.
                IMarkupExtension<BindingBase> seSiLiberaText = new TranslateExtension { Text = "SeSiLibera2" };
                seSiLiberaLabel.SetBinding(Label.TextProperty, seSiLiberaText.ProvideValue(null));

                var seSiLiberaTap = new TapGestureRecognizer();
                // The command comes from the page view model, and the parameter is the workstation
                // item itself as the parameter, so the command knows which workstation the
                // customer tapped.
                seSiLiberaTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SeSiLiberaCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PrenotaQuando5ViewModel))));
                seSiLiberaTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                // The tap is attached to the label, which fills the border, so a tap anywhere
                // inside the bordered area runs the command.
                seSiLiberaLabel.GestureRecognizers.Add(seSiLiberaTap);

                border.Content = seSiLiberaLabel;
                grid.Children.Add(border);

                // The gray box fills row 2 when IsVisibleNoDisponibilita is true and takes no
                // input.
                var noDisponibilitaBox = new BoxView { BackgroundColor = Color.Gray };
                Grid.SetRow(noDisponibilitaBox, 2);
                noDisponibilitaBox.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleNoDisponibilita");
                grid.Children.Add(noDisponibilitaBox);

                // The grid is the template's root, so the list sets the item as its binding
                // context, and each relative binding above starts from it.
                return grid;
            });
        }
    }
}
