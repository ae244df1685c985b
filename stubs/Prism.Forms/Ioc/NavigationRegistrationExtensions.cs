// Stand-in for Prism.Ioc's RegisterForNavigation and RegisterDialog (Prism.Forms), written for
// MelroNex: what the app's RegisterTypes calls.
using Prism.Mvvm;
using Prism.Services.Dialogs;
using Xamarin.Forms;

namespace Prism.Ioc
{
    /// <summary>
    /// A page or dialog is registered under its name (the view's type name unless given), and
    /// its view model, when given, is the one ViewModelLocator wires to it.
    /// </summary>
    public static class NavigationRegistrationExtensions
    {
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry containerRegistry, string name = null)
            where TView : Page
        {
            return containerRegistry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);
        }

        public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry containerRegistry, string name = null)
            where TView : Page
            where TViewModel : class
        {
            ViewModelLocator.Registrations[typeof(TView)] = typeof(TViewModel);
            return containerRegistry.RegisterForNavigation<TView>(name);
        }

        public static IContainerRegistry RegisterDialog<TView, TViewModel>(this IContainerRegistry containerRegistry, string name = null)
            where TView : VisualElement
            where TViewModel : IDialogAware
        {
            ViewModelLocator.Registrations[typeof(TView)] = typeof(TViewModel);
            return containerRegistry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);
        }
    }
}
