using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost;
using DryIoc;
using Prism;
using Prism.Commands;
using Prism.Common;
using Prism.DryIoc;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services.Dialogs;
using Xamarin.Forms;
using Xunit;

namespace TransportMobileClient.Tests
{
    /// <summary>
    /// The rules of the Prism and DryIoc stand-ins (stubs/Prism, stubs/DryIoc) that the app rests on.
    /// </summary>
    public class PrismStubTests
    {
        public interface IClock { }
        public class Clock : IClock { }
        public interface IStore { }
        public interface IKeyProvider { }
        public class Store : IStore, IKeyProvider { }
        public class OtherStore : IStore { }
        public class Repository
        {
            public Repository(IClock clock, INavigationService navigation) { Clock = clock; Navigation = navigation; }
            public IClock Clock { get; }
            public INavigationService Navigation { get; }
        }
        public class Interactor
        {
            public Interactor(Repository repository) { Repository = repository; }
            public Interactor(Repository repository, IStore unregistered) { throw new InvalidOperationException("IStore is not registered"); }
            public Repository Repository { get; }
        }

        [Fact]
        public void UnregisteredClassIsBuiltWithTheConstructorWhoseArgumentsResolveAndGetsResolveTimeArgumentsDeepInTheGraph()
        {
            var container = new Container();
            container.Register<IClock, Clock>(Reuse.Singleton);
            var navigation = new PageNavigationService(null);

            var interactor = container.Resolve<Interactor>(navigation);

            Assert.Same(container.Resolve<IClock>(), interactor.Repository.Clock);
            Assert.Same(navigation, interactor.Repository.Navigation);
            Assert.Throws<ContainerException>(() => container.Resolve<IStore>());
        }

        [Fact]
        public void SingletonAndItsMappingGiveOneInstanceAndTheLastRegistrationWins()
        {
            var extension = new DryIocContainerExtension(new Container());
            extension.RegisterSingleton<IStore, OtherStore>();
            extension.GetContainer().Register<IStore, Store>(Reuse.Singleton);
            extension.GetContainer().RegisterMapping<IKeyProvider, IStore>();
            extension.RegisterSingleton<Store>();

            var store = extension.Resolve<IStore>();

            Assert.IsType<Store>(store);
            Assert.Same(store, extension.Resolve<IStore>());
            Assert.Same(store, extension.Resolve<IKeyProvider>());
            Assert.NotSame(store, extension.Resolve<Store>());
        }

        public class Tick { }

        [Fact]
        public async Task UIThreadSubscriberRunsOnTheContextCapturedWithTheAggregatorAndStopsWhenTheTokenIsDisposed()
        {
            var ui = new QueueContext();
            SynchronizationContext.SetSynchronizationContext(ui);
            var aggregator = new EventAggregator();
            SynchronizationContext.SetSynchronizationContext(null);
            var seenOn = new List<SynchronizationContext>();
            Action<Tick> handler = _ => seenOn.Add(SynchronizationContext.Current);

            var token = aggregator.GetEvent<PubSubEvent<Tick>>().Subscribe(handler, ThreadOption.UIThread);
            await Task.Run(() => aggregator.GetEvent<PubSubEvent<Tick>>().Publish(new Tick()));
            Assert.Empty(seenOn);
            ui.RunAll();
            token.Dispose();
            aggregator.GetEvent<PubSubEvent<Tick>>().Publish(new Tick());
            ui.RunAll();

            Assert.Equal(new[] { ui }, seenOn);
        }

        private sealed class QueueContext : SynchronizationContext
        {
            private readonly Queue<(SendOrPostCallback, object)> _queue = new();
            public override void Post(SendOrPostCallback d, object state) { lock (_queue) _queue.Enqueue((d, state)); }
            public void RunAll()
            {
                var previous = Current;
                SetSynchronizationContext(this);
                while (true)
                {
                    (SendOrPostCallback, object) item;
                    lock (_queue) { if (_queue.Count == 0) break; item = _queue.Dequeue(); }
                    item.Item1(item.Item2);
                }
                SetSynchronizationContext(previous);
            }
        }

        private class Owner : BindableBase
        {
            private bool _canSend;
            public bool CanSend { get => _canSend; set => SetProperty(ref _canSend, value); }
            public DelegateCommand SendCmd => new DelegateCommand(() => { }).ObservesCanExecute(() => CanSend);
        }

        [Fact]
        public void ObservesCanExecuteRaisesCanExecuteChangedWhenTheOwnerChangesTheProperty()
        {
            var owner = new Owner();
            System.Windows.Input.ICommand command = owner.SendCmd;
            var raised = 0;
            command.CanExecuteChanged += (_, _) => raised++;

            Assert.False(command.CanExecute(null));
            owner.CanSend = true;

            Assert.Equal(1, raised);
            Assert.True(command.CanExecute(null));
        }
    }

    /// <summary>
    /// Navigation and dialogs of the Prism stand-in through a small app of the test's own pages, on the host's
    /// Forms platform and UI thread (Forms keeps its state in statics, hence the host's collection).
    /// </summary>
    [Collection(HostCollection.Name)]
    public class PrismNavigationTests
    {
        public class ShellPage : FlyoutPage
        {
            public ShellPage() { Flyout = new ContentPage { Title = "Menu" }; }
        }
        public class ShellVM { public ShellVM(INavigationService navigation) { Navigation = navigation; } public INavigationService Navigation { get; } }
        public class Frame1Page : NavigationPage { }
        public class HomePage : ContentPage { }
        public class DetailPage : ContentPage { }

        public class PageVM : IInitialize, INavigatedAware, IDestructible
        {
            public PageVM(PrismStubTests.Repository repository, INavigationService navigation) { Repository = repository; Navigation = navigation; }
            public PrismStubTests.Repository Repository { get; }
            public INavigationService Navigation { get; }
            public INavigationParameters Initialized { get; private set; }
            public INavigationParameters NavigatedTo { get; private set; }
            public bool Destroyed { get; private set; }
            public string AddOnLeaving { get; set; }
            public void Initialize(INavigationParameters parameters) => Initialized = parameters;
            public void OnNavigatedTo(INavigationParameters parameters) => NavigatedTo = parameters;
            public void OnNavigatedFrom(INavigationParameters parameters) { if (AddOnLeaving != null) parameters.Add(AddOnLeaving, null); }
            public void Destroy() => Destroyed = true;
        }

        public class AskDialog : StackLayout { }
        public class AskDialogVM : IDialogAware
        {
            public event Action<IDialogParameters> RequestClose;
            public IDialogParameters Opened { get; private set; }
            public bool CanCloseDialog() => true;
            public void OnDialogClosed() { }
            public void OnDialogOpened(IDialogParameters parameters) { Opened = parameters; RequestClose?.Invoke(null); }
            public void Answer(bool yes) => RequestClose?.Invoke(new DialogParameters { { "Yes", yes } });
        }

        private class TestApp : PrismApplication
        {
            public TestApp() : base(new Initializer()) { }
            protected override void RegisterTypes(IContainerRegistry registry)
            {
                registry.RegisterForNavigation<ShellPage, ShellVM>();
                registry.RegisterForNavigation<Frame1Page>();
                registry.RegisterForNavigation<HomePage, PageVM>();
                registry.RegisterForNavigation<DetailPage, PageVM>();
                registry.RegisterDialog<AskDialog, AskDialogVM>();
            }
            protected override void OnInitialized() { }
            public INavigationService AppNavigation => NavigationService;
            private class Initializer : IPlatformInitializer
            {
                public void RegisterTypes(IContainerRegistry registry) => registry.RegisterSingleton<PrismStubTests.IClock, PrismStubTests.Clock>();
            }
        }

        private static async Task OnUiThread(Func<TestApp, Task> test)
        {
            using var ui = new UiThread();
            using var platform = new FormsPlatform(ui);
            ui.Invoke(() => platform.Init(new[] { typeof(PrismNavigationTests).Assembly }, HostCollection.NewDataDir()));
            var app = ui.Invoke(() => new TestApp());
            ui.Invoke(() => platform.Load(app));
            await ui.Invoke(() => test(app));
        }

        [Fact]
        public async Task AbsoluteUriBuildsFlyoutNavigationPageAndPageWithViewModelsBoundAndInitialised()
        {
            await OnUiThread(async app =>
            {
                var parameters = new NavigationParameters { { "Region", 5 } };

                var result = await app.AppNavigation.NavigateAsync("/ShellPage/Frame1Page/HomePage", parameters);

                Assert.True(result.Success, result.Exception?.ToString());
                var shell = Assert.IsType<ShellPage>(app.MainPage);
                var frame = Assert.IsType<Frame1Page>(shell.Detail);
                var home = Assert.IsType<HomePage>(frame.CurrentPage);
                Assert.Same(home, PageUtilities.GetCurrentPage(app));
                var vm = Assert.IsType<PageVM>(home.BindingContext);
                Assert.Same(shell, ((PageNavigationService)((ShellVM)shell.BindingContext).Navigation).Page);
                Assert.Same(home, ((PageNavigationService)vm.Navigation).Page);
                Assert.Same(vm.Navigation, vm.Repository.Navigation);
                Assert.Equal(5, vm.Initialized.GetValue<int>("Region"));
                Assert.Same(parameters, vm.NavigatedTo);
            });
        }

        [Fact]
        public async Task GoBackWithParametersReachesThePreviousViewModelWithWhatTheLeavingOneAdded()
        {
            await OnUiThread(async app =>
            {
                await app.AppNavigation.NavigateAsync("/ShellPage/Frame1Page/HomePage");
                var home = (PageVM)PageUtilities.GetCurrentPage(app).BindingContext;
                await home.Navigation.NavigateAsync("DetailPage", animated: false);
                var detailPage = PageUtilities.GetCurrentPage(app);
                var detail = (PageVM)detailPage.BindingContext;
                detail.AddOnLeaving = "Canceled";

                var result = await detail.Navigation.GoBackAsync(new NavigationParameters { { "Selected", "A" } });

                Assert.True(result.Success, result.Exception?.ToString());
                Assert.Equal("A", home.NavigatedTo.GetValue<string>("Selected"));
                Assert.True(home.NavigatedTo.ContainsKey("Canceled"));
                Assert.True(detail.Destroyed);
                Assert.Null(home.NavigatedTo.GetValue<string>("Missing"));

                await home.Navigation.NavigateAsync("DetailPage", animated: false);
                var again = (PageVM)PageUtilities.GetCurrentPage(app).BindingContext;
                again.AddOnLeaving = "Back";
                await ((NavigationPage)PageUtilities.GetCurrentPage(app).Parent).PopAsync();
                Assert.True(home.NavigatedTo.ContainsKey("Back"));
                Assert.True(again.Destroyed);
            });
        }

        [Fact]
        public async Task DialogIsShownOverTheCurrentPageUntilItClosesAndItsResultReachesTheCallback()
        {
            await OnUiThread(async app =>
            {
                await app.AppNavigation.NavigateAsync("/ShellPage/Frame1Page/HomePage");
                var page = (ContentPage)PageUtilities.GetCurrentPage(app);
                var content = page.Content = new Label { Text = "under" };
                var dialogs = app.Container.Resolve<IDialogService>();
                IDialogResult closed = null;

                dialogs.ShowDialog("AskDialog", new DialogParameters { { "Question", "?" } }, r => closed = r);
                var shown = Assert.IsType<DialogContainer>(page.Content);
                var vm = Assert.IsType<AskDialogVM>(shown.Dialog.BindingContext);
                Assert.Equal("?", vm.Opened.GetValue<string>("Question"));
                Assert.Null(closed);
                vm.Answer(true);

                Assert.Same(content, page.Content);
                Assert.Null(closed.Exception);
                Assert.True(closed.Parameters.GetValue<bool>("Yes"));

                dialogs.ShowDialog("NoSuchDialog", null, r => closed = r);
                Assert.NotNull(closed.Exception);
            });
        }
    }
}
