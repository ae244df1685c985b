using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace MelroNex.Views;

public partial class GestionePrenotazioni : ContentPage
{
    /// <summary>The "+" of a new booking, made by InitializeComponentDaCodice.</summary>
    SvgCachedImage NuovaPrenotazioneDaGestionePrenotazioni;

    // The item templates that the page built in code (InitializeComponentDaCodice) names, each made by the piece that draws
    // it: the tab (LoadDataTemplate), the tile (CreateOrdinamentoTemplate), the booking row (riservataTemplate of the XAML), the request row (CreateRichiestaView).
    class ElencoViewsTemplate
    {
        public object[] parentValues;
        public GestionePrenotazioni root;
        public object LoadDataTemplate() => root.LoadDataTemplate().CreateContent();
    }

    class OrdinamentiTemplate
    {
        public object[] parentValues;
        public GestionePrenotazioni root;
        public object LoadDataTemplate() => root.CreateOrdinamentoTemplate().CreateContent();
    }

    class PrenotazioniTemplate
    {
        public object[] parentValues;
        public GestionePrenotazioni root;
        public object LoadDataTemplate() => ((DataTemplate)root.Resources["riservataTemplate"]).CreateContent();
    }

    class RichiesteTemplate
    {
        public object[] parentValues;
        public GestionePrenotazioni root;
        public object LoadDataTemplate() => root.CreateRichiestaView();
    }
}
