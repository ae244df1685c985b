/*
 * Sets up the About page's list, where each item becomes a cell with an image and two labels bound
 * to that item. The list's items come from the page's binding context, and two tap recognizers
 * each open a fixed notice alert.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class About : ContentPage
    {
        public About()
        {
            // Must run first, because it creates lvToDoList and the tap recognizers that the later
            // lines configure.
            InitializeComponent();

            lvToDoList.ItemTemplate = CreatePersonaTemplate();

            // A binding with no source resolves against the page's BindingContext, so the list
            // stays empty until that context exposes PersoneInAzienda.
            lvToDoList.SetBinding(ListView.ItemsSourceProperty, new Binding(path: nameof(MelroNex.ViewModels.AboutViewModel.PersoneInAzienda)));

            tappedAnyListItem.Command = new Command(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(title: "Notice", message: "An item was tapped.", cancel: "OK");
            });

            tappedAnyListItem.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(path: ".", source: RelativeBindingSource.TemplatedParent));

            tappedMarkToDoItem.Command = new Command<MelroNex.Models.Persona>(async (Persona) =>
            {
                await Application.Current.MainPage.DisplayAlert(title: "Notice", message: "You just tapped the check.", cancel: "OK");
            });

            tappedMarkToDoItem.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(path: ".", source: RelativeBindingSource.TemplatedParent));
        }

        private DataTemplate CreatePersonaTemplate()
        {
            // The factory runs once for each cell the list creates. Each cell's BindingContext is
            // its list item, so the three bindings read that item's Image, Nome and Lavoro.
            return new DataTemplate(() =>
            {
                var image = new Image();
                image.SetBinding(Image.SourceProperty, new Binding(path: nameof(MelroNex.Models.Persona.Image)));

                var nome = new Label();
                nome.SetBinding(Label.TextProperty, new Binding(path: nameof(MelroNex.Models.Persona.Nome)));

                var lavoro = new Label();
                lavoro.SetBinding(Label.TextProperty, new Binding(path: nameof(MelroNex.Models.Persona.Lavoro)));

                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Children = { image, nome, lavoro }
                    }
                };
            });
        }
    }
}
