// Stand-in for Prism.Forms (Prism.Navigation), written for this project from its callers; not the maker's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.AppModel;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Navigation for one page (or, with no page, for the application). Each page made by navigation gets
    /// its own service and a new view model built with it, bound as the page's BindingContext.
    /// Absolute URIs ("/A/B/C") replace MainPage. Relative ones go on from the service's page: from a
    /// FlyoutPage they replace its Detail; otherwise the pages are pushed on the page's NavigationPage, or
    /// shown modally when asked for (useModalNavigation) or when there is no NavigationPage.
    /// A FlyoutPage segment takes the next page as its Detail, a NavigationPage segment takes the pages
    /// after it as its stack. Pops (by GoBackAsync, the back button or the navigation bar) tell the
    /// popped page OnNavigatedFrom, the page below OnNavigatedTo (same parameters) and destroy the popped page.
    /// </summary>
    public class PageNavigationService : IPlatformNavigationService
    {
        private static readonly Dictionary<Page, INavigationParameters> PendingBackParameters = new Dictionary<Page, INavigationParameters>();
        private static readonly HashSet<Page> SilentlyRemoved = new HashSet<Page>();

        private readonly IContainerProvider _container;

        public PageNavigationService(IContainerProvider container)
        {
            _container = container;
        }

        /// <summary>The page this service navigates from; null for the application's own service.</summary>
        public Page Page { get; set; }

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null, null, true);

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters) => NavigateAsync(name, parameters, null, true);

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null);

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            try
            {
                parameters = parameters ?? new NavigationParameters();
                var segments = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Split('?')[0])
                    .ToList();
                if (segments.Count == 0) throw new ArgumentException($"No page named in '{name}'.", nameof(name));

                var application = Application.Current;
                if (name.StartsWith("/") || application.MainPage == null)
                    await NavigateAbsolute(application, segments, parameters);
                else
                    await NavigateRelative(application, segments, parameters, useModalNavigation, animated);
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                return new NavigationResult { Success = false, Exception = e };
            }
        }

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            try
            {
                parameters = parameters ?? new NavigationParameters();
                var application = Application.Current;
                var page = Page ?? PageUtilities.GetCurrentPage(application);
                var modalStack = application.MainPage?.Navigation.ModalStack ?? new List<Page>();

                if (page?.Parent is NavigationPage navigation && navigation.Navigation.NavigationStack.Count > 1)
                {
                    SetPending(navigation.CurrentPage, parameters);
                    await navigation.PopAsync();
                }
                else if (page != null && modalStack.Count > 0 && (modalStack.Contains(page) || modalStack.Contains(page.Parent)))
                {
                    SetPending(modalStack.Last(), parameters);
                    await application.MainPage.Navigation.PopModalAsync();
                }
                else
                {
                    throw new InvalidOperationException("There is no page to go back to.");
                }
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                return new NavigationResult { Success = false, Exception = e };
            }
        }

        /// <summary>
        /// Runs the lifecycle of a page that left a NavigationPage or the modal stack, whoever popped it:
        /// OnNavigatedFrom on it, OnNavigatedTo on the page now shown (with the parameters GoBackAsync
        /// was given, else new ones), then Destroy.
        /// </summary>
        public static void OnPagePopped(Application application, Page popped)
        {
            INavigationParameters parameters;
            lock (PendingBackParameters)
            {
                if (SilentlyRemoved.Remove(popped)) return;
                if (PendingBackParameters.TryGetValue(popped, out parameters)) PendingBackParameters.Remove(popped);
            }
            parameters = parameters ?? new NavigationParameters();
            OnNavigatedFrom(PageUtilities.GetCurrentPage(popped), parameters);
            OnNavigatedTo(PageUtilities.GetCurrentPage(application), parameters);
            Destroy(popped);
        }

        private static void SetPending(Page page, INavigationParameters parameters)
        {
            lock (PendingBackParameters)
            {
                PendingBackParameters[page] = parameters;
            }
        }

        private async Task NavigateAbsolute(Application application, List<string> segments, INavigationParameters parameters)
        {
            var from = PageUtilities.GetCurrentPage(application);
            var created = new List<Page>();
            var root = await BuildChain(segments, parameters, created, null);
            if (created.Skip(1).Any(p => p.Parent == null && p != root))
                throw new InvalidOperationException($"'{string.Join("/", segments)}' has a page with no FlyoutPage or NavigationPage to hold it.");

            OnNavigatedFrom(from, parameters);
            var oldRoot = application.MainPage;
            var oldModals = oldRoot?.Navigation.ModalStack.ToList() ?? new List<Page>();
            foreach (var modal in Enumerable.Reverse(oldModals))
            {
                lock (PendingBackParameters) SilentlyRemoved.Add(modal);
                await oldRoot.Navigation.PopModalAsync(false);
                Destroy(modal);
            }
            application.MainPage = root;
            if (oldRoot != null) Destroy(oldRoot);
            foreach (var page in created) OnNavigatedTo(page, parameters);
        }

        private async Task NavigateRelative(Application application, List<string> segments, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var owner = Page ?? PageUtilities.GetCurrentPage(application);
            var from = PageUtilities.GetCurrentPage(owner);
            var created = new List<Page>();

            if (owner is FlyoutPage flyout && useModalNavigation != true)
            {
                var detail = await BuildChain(segments, parameters, created, null);
                OnNavigatedFrom(from, parameters);
                var oldDetail = flyout.Detail;
                flyout.Detail = detail;
                flyout.IsPresented = false;
                if (oldDetail != null) Destroy(oldDetail);
            }
            else
            {
                // A chain that starts with its own FlyoutPage or NavigationPage is shown modally, as is
                // any chain from a page with no NavigationPage around it.
                var navigation = useModalNavigation == true ? null : owner as NavigationPage ?? owner.Parent as NavigationPage;
                var root = await BuildChain(segments, parameters, created, navigation);
                OnNavigatedFrom(from, parameters);
                if (navigation == null || root is NavigationPage || root is FlyoutPage)
                    await application.MainPage.Navigation.PushModalAsync(root, animated);
                else
                    foreach (var page in created.Where(p => p.Parent == null)) await navigation.PushAsync(page, animated);
            }
            foreach (var page in created) OnNavigatedTo(page, parameters);
        }

        /// <summary>
        /// Makes the pages named by <paramref name="segments"/>, each initialised, and joins them: a
        /// FlyoutPage takes the next page as Detail, a NavigationPage takes the following pages as its
        /// stack. Pages meant for <paramref name="pushTarget"/> are left unparented for the caller to push.
        /// </summary>
        /// <returns>The first page.</returns>
        private async Task<Page> BuildChain(List<string> segments, INavigationParameters parameters, List<Page> created, NavigationPage pushTarget)
        {
            Page root = null;
            Page previous = null;
            NavigationPage navigation = pushTarget;
            foreach (var segment in segments)
            {
                var page = CreatePage(segment);
                await Initialize(page, parameters);
                created.Add(page);
                root = root ?? page;

                if (previous is FlyoutPage flyout)
                {
                    flyout.Detail = page;
                }
                else if (navigation != null && navigation != pushTarget && !(page is NavigationPage) && !(page is FlyoutPage))
                {
                    await navigation.PushAsync(page, false);
                }
                if (page is NavigationPage newNavigation) navigation = newNavigation;
                previous = page;
            }
            return root;
        }

        private Page CreatePage(string name)
        {
            var navigationService = new PageNavigationService(_container);
            var parameter = (typeof(INavigationService), (object)navigationService);
            Page page;
            try
            {
                page = (Page)_container.Resolve(typeof(Page), name, parameter);
            }
            catch (Exception e) when (!(e is System.Reflection.TargetInvocationException))
            {
                throw new InvalidOperationException($"No page is registered for navigation as '{name}', or it could not be made: {e.Message}", e);
            }
            navigationService.Page = page;

            var viewModelType = ViewModelLocationProvider.GetViewModelType(page.GetType());
            if (viewModelType != null)
                page.BindingContext = _container.Resolve(viewModelType, parameter);

            page.Appearing += (_, __) => ForPageAndViewModel<IPageLifecycleAware>(page, a => a.OnAppearing());
            page.Disappearing += (_, __) => ForPageAndViewModel<IPageLifecycleAware>(page, a => a.OnDisappearing());
            if (page is NavigationPage navigationPage)
                navigationPage.Popped += (_, args) => OnPagePopped(Application.Current, args.Page);
            return page;
        }

        private static async Task Initialize(Page page, INavigationParameters parameters)
        {
            ForPageAndViewModel<IInitialize>(page, i => i.Initialize(parameters));
            foreach (var initialize in PageAndViewModel<IInitializeAsync>(page))
                await initialize.InitializeAsync(parameters);
        }

        private static void OnNavigatedFrom(Page page, INavigationParameters parameters)
        {
            if (page != null) ForPageAndViewModel<INavigatedAware>(page, a => a.OnNavigatedFrom(parameters));
        }

        private static void OnNavigatedTo(Page page, INavigationParameters parameters)
        {
            if (page != null) ForPageAndViewModel<INavigatedAware>(page, a => a.OnNavigatedTo(parameters));
        }

        /// <summary>Destroys the page, the pages it holds and their view models; dialogs open over them close.</summary>
        private static void Destroy(Page page)
        {
            foreach (var inner in PageUtilities.GetPagesWithin(page).ToList())
            {
                var dialogs = new List<DialogContainer>();
                for (var dialog = (inner as ContentPage)?.Content as DialogContainer; dialog != null; dialog = dialog.PageContent as DialogContainer)
                    dialogs.Add(dialog);
                foreach (var dialog in dialogs) dialog.Dismiss();
                ForPageAndViewModel<IDestructible>(inner, d => d.Destroy());
            }
        }

        private static void ForPageAndViewModel<T>(Page page, Action<T> action) where T : class
        {
            foreach (var aware in PageAndViewModel<T>(page)) action(aware);
        }

        private static IEnumerable<T> PageAndViewModel<T>(Page page) where T : class
        {
            var list = new List<T>();
            if (page is T pageAware) list.Add(pageAware);
            if (page.BindingContext is T viewModelAware && !ReferenceEquals(page.BindingContext, page)) list.Add(viewModelAware);
            return list;
        }
    }
}
