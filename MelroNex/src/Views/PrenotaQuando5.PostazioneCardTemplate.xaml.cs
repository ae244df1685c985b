/*
 * Builds in code the card for one item: a cached photo inside a colored border, with a centered
 * description label below it. Tapping anywhere on the card sends the item to the page view model's
 * SelectPostazioneCommand.
 */
using MelroNex.ViewModels;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
namespace MelroNex.Views
{
	/// <summary>
	/// Page to produce a Xamarin.Forms user interface for the application.
	/// </summary>
	public partial class PrenotaQuando5 : ContentPage
	{
		/// <summary>
		/// Each call builds a new view tree. Its bindings resolve against whatever item becomes the
		/// grid's BindingContext.
		/// </summary>
		private object LoadDataTemplateCard()
		{
			Grid grid = new Grid
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto }
				}
			};
			TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
			// The card's own context is the item, so the command is looked up on the nearest
			// ancestor whose BindingContext is a PrenotaQuando5ViewModel.
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectPostazioneCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PrenotaQuando5ViewModel))));
			// "." passes the bound item itself as the command parameter.
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
			grid.GestureRecognizers.Add(tapGestureRecognizer);
			SfBorder sfBorder = new SfBorder
			{
				Margin = new Thickness(5.0)
			};
			sfBorder.SetBinding(SfBorder.BorderColorProperty, "ColoreDescrizione");
			sfBorder.SetValue(SfBorder.BorderThicknessProperty, new Thickness(0.5));
			CachedImage cachedImage = new CachedImage
			{
				StyleId = "FotoPostazione",
				WidthRequest = 150.0,
				HeightRequest = 150.0,
				Margin = new Thickness(5.0),
				HorizontalOptions = LayoutOptions.Fill
			};
			cachedImage.SetBinding(CachedImage.SourceProperty, "Foto");
			sfBorder.Content = cachedImage;
			grid.Children.Add(sfBorder);
			Grid grigliaDescrizione = new Grid
			{
				Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			// Row 1 puts the description under the photo, and the border stays in the default row
			// 0.
			Grid.SetRow(grigliaDescrizione, 1);
			Label label = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			// Dynamic resources follow later changes to the matching resource keys.
			label.SetDynamicResource(Label.FontFamilyProperty, "HelveticaNeue");
			label.SetDynamicResource(Label.TextColorProperty, "Giallo");
			label.SetBinding(Label.TextProperty, "Descrizione");
			grigliaDescrizione.Children.Add(label);
			grid.Children.Add(grigliaDescrizione);
			return grid;
		}
	}
}
