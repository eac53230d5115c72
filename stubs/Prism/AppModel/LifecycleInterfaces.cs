// Stand-in for Prism.Forms (Prism.AppModel), written for this project from its callers; not the maker's code.
namespace Prism.AppModel
{
    /// <summary>The page's Appearing and Disappearing, passed to its view model.</summary>
    public interface IPageLifecycleAware
    {
        void OnAppearing();

        void OnDisappearing();
    }

    /// <summary>The application's sleep and resume, passed to the current page and its view model.</summary>
    public interface IApplicationLifecycleAware
    {
        void OnResume();

        void OnSleep();
    }
}
