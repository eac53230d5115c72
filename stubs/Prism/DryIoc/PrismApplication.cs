// Stand-in for Prism.DryIoc.Forms, written for this project from its callers; not the maker's code.
using DryIoc;
using Prism.AppModel;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Forms;

namespace Prism.DryIoc
{
    /// <summary>
    /// An application whose container is set up inside this constructor, before the derived class's
    /// constructor body runs: Prism's own services, then the platform initializer's registrations, then
    /// <see cref="RegisterTypes"/>, then <see cref="OnInitialized"/>.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        protected PrismApplication(IPlatformInitializer initializer = null)
        {
            var extension = new DryIocContainerExtension(new Container());
            Container = extension;
            extension.RegisterInstance(typeof(IContainerProvider), extension);
            // Made now so that UIThread subscriptions post to the context of the thread making the app.
            extension.RegisterInstance(typeof(IEventAggregator), new EventAggregator());
            extension.Register(typeof(INavigationService), typeof(PageNavigationService));
            extension.RegisterSingleton(typeof(IPageDialogService), typeof(PageDialogService));
            extension.RegisterSingleton(typeof(IDialogService), typeof(DialogService));
            ModalPopped += (_, args) => PageNavigationService.OnPagePopped(this, args.Modal);
            ViewModelLocationProvider.DefaultViewModelFactory = (_, viewModelType) => extension.Resolve(viewModelType);

            initializer?.RegisterTypes(extension);
            RegisterTypes(extension);
            OnInitialized();
        }

        public IContainerProvider Container { get; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        protected override void OnSleep()
        {
            base.OnSleep();
            ForEachOnCurrentPage<IApplicationLifecycleAware>(a => a.OnSleep());
        }

        protected override void OnResume()
        {
            base.OnResume();
            ForEachOnCurrentPage<IApplicationLifecycleAware>(a => a.OnResume());
        }

        private void ForEachOnCurrentPage<T>(System.Action<T> action) where T : class
        {
            var page = PageUtilities.GetCurrentPage(this);
            if (page == null) return;
            if (page is T aware) action(aware);
            if (page.BindingContext is T viewModel && !ReferenceEquals(viewModel, page)) action(viewModel);
        }
    }
}
