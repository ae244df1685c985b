// Stand-in for Prism.Mvvm.ViewModelLocator (Prism.Forms), written for MelroNex: the attached
// property AutowireViewModel that the views set in XAML or in code.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    /// <summary>
    /// Setting AutowireViewModel to true gives the view its view model at once: the type
    /// registered for the view, else X.Views.Name -> X.ViewModels.NameViewModel in the view's
    /// assembly, made by the application's container.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null, propertyChanged: OnAutowireViewModelChanged);

        // View type -> view model type, from RegisterForNavigation and RegisterDialog.
        internal static readonly Dictionary<Type, Type> Registrations = new Dictionary<Type, Type>();

        // Set by PrismApplicationBase: builds a view model for a view through the container.
        internal static Func<BindableObject, Type, object> ViewModelFactory;

        public static bool? GetAutowireViewModel(BindableObject bindable)
        {
            return (bool?)bindable.GetValue(AutowireViewModelProperty);
        }

        public static void SetAutowireViewModel(BindableObject bindable, bool? value)
        {
            bindable.SetValue(AutowireViewModelProperty, value);
        }

        private static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((bool?)newValue == true)
            {
                Autowire(bindable);
            }
        }

        internal static void Autowire(BindableObject view)
        {
            var viewModelType = ViewModelTypeFor(view.GetType());
            if (viewModelType == null || viewModelType.IsInstanceOfType(view.BindingContext))
            {
                return;
            }

            view.BindingContext = ViewModelFactory != null
                ? ViewModelFactory(view, viewModelType)
                : Activator.CreateInstance(viewModelType);
        }

        private static Type ViewModelTypeFor(Type viewType)
        {
            if (Registrations.TryGetValue(viewType, out var registered))
            {
                return registered;
            }

            // The case of the name is not minded, so Views.Feedback finds ViewModels.FeedBackViewModel.
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            var suffix = name.EndsWith("View") ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name + suffix, false, true);
        }
    }
}
