// Stand-in for Prism.Navigation's navigation contracts (Prism.Forms), written for MelroNex from
// how its view models navigate.
using System;
using System.Threading.Tasks;

namespace Prism.Navigation
{
    /// <summary>
    /// Names are those given to RegisterForNavigation: "Page" pushes onto the current
    /// NavigationPage, "/Page" starts a new NavigationPage as MainPage, "A/B" goes through both,
    /// and a "NavigationPage" segment is accepted. A failure is answered, not thrown.
    /// </summary>
    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);

        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);

        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated);

        Task<INavigationResult> GoBackAsync();

        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);

        Task<INavigationResult> GoBackAsync(INavigationParameters parameters, bool? useModalNavigation, bool animated);
    }

    public interface INavigationResult
    {
        bool Success { get; }

        Exception Exception { get; }
    }

    public class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }

        public Exception Exception { get; set; }
    }

    public interface INavigationParameters : System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>
    {
        object this[string key] { get; }

        void Add(string key, object value);

        bool ContainsKey(string key);

        T GetValue<T>(string key);

        bool TryGetValue<T>(string key, out T value);
    }

    public class NavigationParameters : Common.ParametersBase, INavigationParameters
    {
    }

    /// <summary>
    /// Called on the page left and on the page reached, view model and page alike.
    /// </summary>
    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware
    {
    }

    /// <summary>
    /// Called once on a page newly created by navigation, before it is shown.
    /// </summary>
    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    public interface IInitializeAsync
    {
        Task InitializeAsync(INavigationParameters parameters);
    }
}
