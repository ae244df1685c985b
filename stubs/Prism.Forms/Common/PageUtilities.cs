// Stand-in for Prism.Common.PageUtilities (Prism.Forms), written for MelroNex: finding pages in the
// Xamarin.Forms tree and calling the navigation interfaces on a page and its view model.
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Common
{
    internal static class PageUtilities
    {
        /// <summary>
        /// The page the user sees: the top modal page if there is one, else MainPage, each taken
        /// down to the current page of its NavigationPage or tabs.
        /// </summary>
        public static Page CurrentPage()
        {
            var mainPage = Application.Current?.MainPage;
            if (mainPage == null)
            {
                return null;
            }

            var modalStack = mainPage.Navigation.ModalStack;
            return Leaf(modalStack.Count > 0 ? modalStack[modalStack.Count - 1] : mainPage);
        }

        public static Page Leaf(Page page)
        {
            while (true)
            {
                if (page is IPageContainer<Page> container && container.CurrentPage != null)
                {
                    page = container.CurrentPage;
                }
                else if (page is FlyoutPage flyout && flyout.Detail != null)
                {
                    page = flyout.Detail;
                }
                else
                {
                    return page;
                }
            }
        }

        /// <summary>
        /// The element itself if it is a page, else the nearest page above it.
        /// </summary>
        public static Page PageOf(Element element)
        {
            while (element != null && !(element is Page))
            {
                element = element.Parent;
            }

            return (Page)element;
        }

        /// <summary>
        /// The ancestor (or the element itself) that hangs straight from the Application, that is
        /// MainPage or a modal page; null if the element is not shown.
        /// </summary>
        public static Page RootOf(Element element)
        {
            while (element != null && !(element.Parent is Application))
            {
                element = element.Parent;
            }

            return element as Page;
        }

        public static NavigationPage NavigationPageOf(Element element)
        {
            for (var parent = element; parent != null; parent = parent.Parent)
            {
                if (parent is NavigationPage navigationPage)
                {
                    return navigationPage;
                }
            }

            return null;
        }

        public static bool IsTopModal(Page root)
        {
            var modalStack = Application.Current?.MainPage?.Navigation.ModalStack;
            return root != null && modalStack != null && modalStack.Count > 0 && modalStack[modalStack.Count - 1] == root;
        }

        /// <summary>
        /// Calls the action on the page if it is a T, then on its view model if that is a T.
        /// </summary>
        public static void Invoke<T>(Page page, Action<T> action) where T : class
        {
            foreach (var target in Targets<T>(page))
            {
                action(target);
            }
        }

        public static async Task InvokeAsync<T>(Page page, Func<T, Task> action) where T : class
        {
            foreach (var target in Targets<T>(page))
            {
                await action(target);
            }
        }

        private static T[] Targets<T>(Page page) where T : class
        {
            if (page == null)
            {
                return new T[0];
            }

            return new[] { page as T, page.BindingContext as T }
                .Where(target => target != null)
                .Distinct()
                .ToArray();
        }
    }
}
