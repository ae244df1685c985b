// Stand-in for Prism.Mvvm.ViewModelLocationProvider (Prism.Core), written for MelroNex: the view
// model of a view that is no page (a user control), for ViewModelLocator to wire.
namespace Prism.Mvvm
{
    public static class ViewModelLocationProvider
    {
        public static void Register<T, VM>() => ViewModelLocator.Registrations[typeof(T)] = typeof(VM);
    }
}
