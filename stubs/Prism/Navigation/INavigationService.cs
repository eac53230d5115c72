// Stand-in for Prism.Forms (Prism.Navigation), written for this project from its callers; not the maker's code.
using System.Linq;
using System.Threading.Tasks;

namespace Prism.Navigation
{
    /// <summary>
    /// Navigation by URI of registered page names: "/A/B/C" replaces the application's MainPage, "B/C"
    /// goes on from the page this service belongs to.
    /// </summary>
    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);

        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);

        Task<INavigationResult> GoBackAsync();

        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
    }

    /// <summary>The form with modal and animation choices, reached through the extension method.</summary>
    public interface IPlatformNavigationService : INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated);
    }

    public static class INavigationServiceExtensions
    {
        public static Task<INavigationResult> NavigateAsync(this INavigationService navigationService, string name, params (string Key, object Value)[] parameters)
        {
            var navigationParameters = new NavigationParameters();
            foreach (var (key, value) in parameters) navigationParameters.Add(key, value);
            return navigationService.NavigateAsync(name, navigationParameters);
        }

        public static Task<INavigationResult> NavigateAsync(this INavigationService navigationService, string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            return navigationService is IPlatformNavigationService platform
                ? platform.NavigateAsync(name, parameters, useModalNavigation, animated)
                : navigationService.NavigateAsync(name, parameters);
        }
    }
}
