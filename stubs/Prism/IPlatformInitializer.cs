// Stand-in for Prism.Forms, written for this project from its callers; not the maker's code.
using Prism.Ioc;

namespace Prism
{
    /// <summary>The platform head's registrations, run before the application's own.</summary>
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}
