// Stand-in for Prism.Forms (Prism.Ioc), written for this project from its callers; not the maker's code.
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public static class ContainerRegistryExtensions
    {
        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.Register(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry Register<T>(this IContainerRegistry registry)
            => registry.Register(typeof(T), typeof(T));

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry)
            => registry.RegisterSingleton(typeof(T), typeof(T));

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance)
            => registry.RegisterInstance(typeof(T), instance);

        public static bool IsRegistered<T>(this IContainerRegistry registry)
            => registry.IsRegistered(typeof(T));

        /// <summary>Makes the page navigable under its type name, with no view model of its own.</summary>
        public static void RegisterForNavigation<TView>(this IContainerRegistry registry) where TView : Page
        {
            registry.Register(typeof(Page), typeof(TView), typeof(TView).Name);
        }

        /// <summary>Makes the page navigable under its type name; navigation binds it a new
        /// <typeparamref name="TViewModel"/> built with the page's own navigation service.</summary>
        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry) where TView : Page
        {
            registry.RegisterForNavigation<TView>();
            ViewModelLocationProvider.Register(typeof(TView), typeof(TViewModel));
        }

        /// <summary>A dialog view that is its own IDialogAware.</summary>
        public static void RegisterDialog<TView>(this IContainerRegistry registry) where TView : View
        {
            registry.Register(typeof(View), typeof(TView), typeof(TView).Name);
        }

        public static void RegisterDialog<TView, TViewModel>(this IContainerRegistry registry) where TView : View
        {
            registry.RegisterDialog<TView>();
            ViewModelLocationProvider.Register(typeof(TView), typeof(TViewModel));
        }
    }

    public static class ContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
    }
}
