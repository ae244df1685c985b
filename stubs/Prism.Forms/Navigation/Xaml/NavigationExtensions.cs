// Stand-in for Prism.Navigation.Xaml's markup extensions NavigateTo and GoBack (Prism.Forms),
// written for MelroNex: commands for swipes, from XAML ({prism:NavigateTo Name=...},
// {prism:GoBack}) or built in code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prism.Navigation.Xaml
{
    /// <summary>
    /// A command that navigates from the page it sits on: SourcePage if given, else the page
    /// found among the parents given to ProvideValue, else the page above the target element.
    /// </summary>
    public abstract class NavigationExtensionBase : BindableObject, IMarkupExtension<ICommand>, ICommand
    {
        private Element _targetElement;

        private Page _parentPage;

        public Page SourcePage { get; set; }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public async void Execute(object parameter)
        {
            var app = Application.Current as PrismApplicationBase;
            if (app == null)
            {
                return;
            }

            var source = (Element)SourcePage ?? _parentPage ?? _targetElement;
            await Navigate(PrismApplicationBase.CreateNavigationService(app.ContainerExtension, source));
        }

        internal abstract Task Navigate(INavigationService navigationService);

        public ICommand ProvideValue(IServiceProvider serviceProvider)
        {
            var valueTarget = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            _targetElement = valueTarget?.TargetObject as Element;
            // Xamarin.Forms keeps the interface that lists the parents internal: read it by name.
            var parents = valueTarget?.GetType().GetInterfaces()
                .FirstOrDefault(type => type.Name == "IProvideParentValues")?
                .GetProperty("ParentObjects")?.GetValue(valueTarget) as IEnumerable<object>;
            var rootObject = (serviceProvider?.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider)?.RootObject;
            _parentPage = parents?.OfType<Page>().FirstOrDefault() ?? rootObject as Page;

            return this;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }

    public class NavigateToExtension : NavigationExtensionBase
    {
        public static readonly BindableProperty NameProperty =
            BindableProperty.Create(nameof(Name), typeof(string), typeof(NavigateToExtension));

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        internal override Task Navigate(INavigationService navigationService)
        {
            return navigationService.NavigateAsync(Name);
        }
    }

    public class GoBackExtension : NavigationExtensionBase
    {
        internal override Task Navigate(INavigationService navigationService)
        {
            return navigationService.GoBackAsync();
        }
    }
}
