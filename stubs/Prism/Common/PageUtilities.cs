// Stand-in for Prism.Forms (Prism.Common), written for this project from its callers; not the maker's code.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Prism.Common
{
    /// <summary>Finding the page the user sees. Appearing and Disappearing are the platform's to send.</summary>
    public static class PageUtilities
    {
        /// <summary>
        /// The page on top: the last modal page, else MainPage, then down through FlyoutPage.Detail and
        /// NavigationPage.CurrentPage (and any other page container's current page).
        /// </summary>
        public static Page GetCurrentPage(Application application)
        {
            if (application?.MainPage == null) return null;
            var modal = application.MainPage.Navigation.ModalStack.LastOrDefault();
            return GetCurrentPage(modal ?? application.MainPage);
        }

        /// <summary>The page on top within <paramref name="page"/>.</summary>
        public static Page GetCurrentPage(Page page)
        {
            while (true)
            {
                switch (page)
                {
                    case FlyoutPage flyout when flyout.Detail != null:
                        page = flyout.Detail;
                        break;
                    case IPageContainer<Page> container when container.CurrentPage != null:
                        page = container.CurrentPage;
                        break;
                    default:
                        return page;
                }
            }
        }

        /// <summary>The page and the pages it holds (navigation stack, flyout and detail), innermost first.</summary>
        public static IEnumerable<Page> GetPagesWithin(Page page)
        {
            switch (page)
            {
                case NavigationPage navigation:
                    foreach (var child in navigation.Navigation.NavigationStack.Reverse().SelectMany(GetPagesWithin)) yield return child;
                    break;
                case FlyoutPage flyout:
                    if (flyout.Detail != null)
                        foreach (var child in GetPagesWithin(flyout.Detail)) yield return child;
                    if (flyout.Flyout != null)
                        foreach (var child in GetPagesWithin(flyout.Flyout)) yield return child;
                    break;
            }
            yield return page;
        }
    }
}
