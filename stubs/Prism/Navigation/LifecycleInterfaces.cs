// Stand-in for Prism (Prism.Navigation), written for this project from its callers; not the maker's code.
using System.Threading.Tasks;

namespace Prism.Navigation
{
    /// <summary>Called once on a new page's view model, before it is shown, with the navigation's parameters.</summary>
    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    /// <summary>As IInitialize, awaited before the page is shown.</summary>
    public interface IInitializeAsync
    {
        Task InitializeAsync(INavigationParameters parameters);
    }

    /// <summary>Told when navigation leaves the page and when it arrives at it (also on going back).</summary>
    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    /// <summary>Called when the page leaves the navigation stack for good.</summary>
    public interface IDestructible
    {
        void Destroy();
    }
}
