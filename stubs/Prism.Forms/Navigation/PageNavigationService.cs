// Stand-in for Prism.Navigation.PageNavigationService (Prism.Forms), written for MelroNex: Prism
// navigation done with Xamarin.Forms' own NavigationPage and modal stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Navigates from the page of its Source element (the page whose view model it was given
    /// to), or from the page on top when it has none or that page is no longer shown.
    /// </summary>
    public class PageNavigationService : INavigationService
    {
        // Pages that this service is popping, so that NavigationPage.Popped tells them apart from
        // a pop done by the hardware back button.
        private static readonly HashSet<Page> PoppingByService = new HashSet<Page>();

        private static readonly ConditionalWeakTable<NavigationPage, object> Hooked = new ConditionalWeakTable<NavigationPage, object>();

        private readonly IContainerExtension _container;

        public PageNavigationService(IContainerExtension container)
        {
            _container = container;
        }

        internal Element Source { get; set; }

        public Task<INavigationResult> NavigateAsync(string name)
        {
            return NavigateAsync(name, null, null, true);
        }

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
        {
            return NavigateAsync(name, parameters, null, true);
        }

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            try
            {
                parameters = parameters ?? new NavigationParameters();
                var app = Application.Current ?? throw new InvalidOperationException("There is no Application to navigate in.");

                // Every page is made before anything changes, so an unknown name leaves the
                // screen as it was.
                var pages = new List<Page>();
                // Segments are split on '/' only, so a query such as 'Page?id=1', which Prism
                // reads into the parameters, stays part of the segment name and finds no
                // registered page here.
                foreach (var segment in (name ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var page = CreatePage(segment);
                    if (page != null)
                    {
                        pages.Add(page);
                    }
                }

                if (pages.Count == 0)
                {
                    throw new ArgumentException($"'{name}' names no page to navigate to.", nameof(name));
                }

                // As in Prism, the tabs of a TabbedPage are initialized with it.
                foreach (var page in pages.SelectMany(p => p is TabbedPage tabs ? new[] { p }.Concat(tabs.Children) : new[] { p }))
                {
                    PageUtilities.Invoke<IInitialize>(page, aware => aware.Initialize(parameters));
                    await PageUtilities.InvokeAsync<IInitializeAsync>(page, aware => aware.InitializeAsync(parameters));
                }

                // No IConfirmNavigation or IConfirmNavigationAsync check runs before the screen
                // changes, as it would in Prism, so a view model cannot veto a navigation here.
                var from = PageUtilities.CurrentPage();
                var start = SourcePage() ?? from;
                var navigationPage = PageUtilities.NavigationPageOf(start);
                var toPush = new List<Page>(pages);

                if (name.StartsWith("/") || start == null || (useModalNavigation != true && navigationPage == null && !PageUtilities.IsTopModal(PageUtilities.RootOf(start))))
                {
                    // A new stack: MainPage becomes a NavigationPage with the first page as root.
                    await PopAllModals();
                    // Prism sets an absolute target as MainPage as it is and wraps it in a
                    // NavigationPage only for a 'NavigationPage' segment; here the stack is
                    // wrapped either way, and that segment is dropped.
                    navigationPage = Hook(new NavigationPage(toPush[0]));
                    app.MainPage = navigationPage;
                    toPush.RemoveAt(0);
                }
                else if (useModalNavigation == true || navigationPage == null)
                {
                    // From a modal page outside any NavigationPage: the pages go on top, modally.
                    navigationPage = Hook(new NavigationPage(toPush[0]));
                    await app.MainPage.Navigation.PushModalAsync(navigationPage, animated);
                    toPush.RemoveAt(0);
                }

                Hook(navigationPage);
                foreach (var page in toPush)
                {
                    await navigationPage.PushAsync(page, animated);
                }

                PageUtilities.Invoke<INavigatedAware>(from, aware => aware.OnNavigatedFrom(parameters));
                foreach (var page in pages)
                {
                    PageUtilities.Invoke<INavigatedAware>(page, aware => aware.OnNavigatedTo(parameters));
                }

                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                return new NavigationResult { Success = false, Exception = ex };
            }
        }

        public Task<INavigationResult> GoBackAsync()
        {
            return GoBackAsync(null, null, true);
        }

        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            return GoBackAsync(parameters, null, true);
        }

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            try
            {
                parameters = parameters ?? new NavigationParameters();
                var start = SourcePage() ?? PageUtilities.CurrentPage() ?? throw new InvalidOperationException("There is no page to go back from.");
                var navigationPage = PageUtilities.NavigationPageOf(start);
                var root = PageUtilities.RootOf(start);
                Page from;

                if (navigationPage != null && navigationPage.StackDepth > 1 && useModalNavigation != true)
                {
                    var popped = navigationPage.CurrentPage;
                    from = PageUtilities.Leaf(popped);
                    PoppingByService.Add(popped);
                    try
                    {
                        // The popped page and its view model are not given IDestructible.Destroy,
                        // which Prism calls on pages it removes.
                        await navigationPage.PopAsync(animated);
                    }
                    finally
                    {
                        PoppingByService.Remove(popped);
                    }
                }
                else if (PageUtilities.IsTopModal(root))
                {
                    from = PageUtilities.Leaf(root);
                    if (await Application.Current.MainPage.Navigation.PopModalAsync(animated) == null)
                    {
                        throw new InvalidOperationException("The modal page refused to close.");
                    }
                }
                else
                {
                    throw new InvalidOperationException("There is no page to go back to.");
                }

                PageUtilities.Invoke<INavigatedAware>(from, aware => aware.OnNavigatedFrom(parameters));
                PageUtilities.Invoke<INavigatedAware>(PageUtilities.CurrentPage(), aware => aware.OnNavigatedTo(parameters));
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                return new NavigationResult { Success = false, Exception = ex };
            }
        }

        /// <summary>
        /// The page registered under the name, view model wired; null for a "NavigationPage"
        /// segment, since every stack made here is a NavigationPage already.
        /// </summary>
        private Page CreatePage(string name)
        {
            if (!_container.IsRegistered(typeof(object), name))
            {
                if (name == nameof(NavigationPage))
                {
                    return null;
                }

                throw new KeyNotFoundException($"No page is registered for navigation under the name '{name}'.");
            }

            var page = _container.Resolve(typeof(object), name) as Page
                ?? throw new InvalidOperationException($"'{name}' is registered for navigation but is not a Page.");
            if (page is NavigationPage)
            {
                return null;
            }

            if (page.BindingContext == null && ViewModelLocator.GetAutowireViewModel(page) != false)
            {
                ViewModelLocator.Autowire(page);
            }

            return page;
        }

        private Page SourcePage()
        {
            var page = PageUtilities.PageOf(Source);
            return PageUtilities.RootOf(page) != null ? page : null;
        }

        private static async Task PopAllModals()
        {
            var navigation = Application.Current.MainPage?.Navigation;
            while (navigation != null && navigation.ModalStack.Count > 0)
            {
                var count = navigation.ModalStack.Count;
                await navigation.PopModalAsync(false);
                if (navigation.ModalStack.Count == count)
                {
                    break;
                }
            }
        }

        private static NavigationPage Hook(NavigationPage navigationPage)
        {
            if (!Hooked.TryGetValue(navigationPage, out _))
            {
                Hooked.Add(navigationPage, null);
                navigationPage.Popped += OnPopped;
            }

            return navigationPage;
        }

        /// <summary>
        /// A pop that Xamarin.Forms did by itself (hardware back) still tells the page left and
        /// the page reached.
        /// </summary>
        private static void OnPopped(object sender, NavigationEventArgs e)
        {
            if (PoppingByService.Contains(e.Page))
            {
                return;
            }

            var parameters = new NavigationParameters();
            PageUtilities.Invoke<INavigatedAware>(PageUtilities.Leaf(e.Page), aware => aware.OnNavigatedFrom(parameters));
            PageUtilities.Invoke<INavigatedAware>(PageUtilities.Leaf(((NavigationPage)sender).CurrentPage), aware => aware.OnNavigatedTo(parameters));
        }
    }
}
