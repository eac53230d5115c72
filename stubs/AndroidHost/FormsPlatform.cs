// Stand-in for the Android head's Xamarin.Forms platform (Forms.Init and the activity's renderers): Device's platform
// services on the one UI thread, the system resources Application asks for, the animation ticker, the modal stack with
// the Appearing/Disappearing the renderers send, and the alerts Page.DisplayAlert asks the platform to show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidHost
{
    public sealed class FormsPlatform : INavigation, IDisposable
    {
        private static readonly HttpClient ImageHttp = new HttpClient();
        private readonly UiThread _ui;
        private readonly List<Page> _modalStack = new List<Page>();
        private readonly List<AlertArguments> _alerts = new List<AlertArguments>();
        private Application? _application;
        private string _storageDir = "";

        public FormsPlatform(UiThread ui)
        {
            _ui = ui;
        }

        /// <summary>Open alerts, the newest last; the newest is the one on top of the screen.</summary>
        public IReadOnlyList<AlertArguments> Alerts => _alerts;

        /// <summary>What Forms.Init does: Device gets the platform services. Runs on the UI thread.</summary>
        public void Init(IEnumerable<Assembly> appAssemblies, string storageDir)
        {
            _storageDir = storageDir;
            Directory.CreateDirectory(storageDir);
            foreach (var assembly in appAssemblies.ToList())
            foreach (var name in assembly.GetReferencedAssemblies())
            {
                try { Assembly.Load(name); }
                catch (FileNotFoundException) { }
            }

            Device.PlatformServices = new PlatformServices(this);
            Device.Info = new PhoneDeviceInfo();
            // The idiom is always Phone here, while the Android platform chooses between phone and
            // tablet from the screen.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(Array.Empty<string>());
            Ticker.SetDefault(new UiTicker(_ui));
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            // An alert is only stored until AnswerAlert takes it; Android shows a dialog and
            // completes it when a button is tapped.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, alert) => _alerts.Add(alert));
        }

        /// <summary>What LoadApplication does: the platform shows the application's main page and its modal pages.</summary>
        public void Load(Application application)
        {
            _application = application;
            application.NavigationProxy.Inner = this;
            application.PropertyChanging += (_, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    HideAll();
            };
            application.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage) && application.MainPage != null)
                    Show(application.MainPage);
            };
            application.DescendantAdded += (_, e) => Enable(e.Element);
            if (application.MainPage != null) Show(application.MainPage);
        }

        /// <summary>The page on top: the newest modal page, else the main page.</summary>
        public Page? TopPage => _modalStack.LastOrDefault() ?? _application?.MainPage;

        /// <summary>Answers the newest alert, as tapping one of its buttons does.</summary>
        public bool AnswerAlert(bool accept)
        {
            if (_alerts.Count == 0) return false;
            var alert = _alerts[_alerts.Count - 1];
            _alerts.RemoveAt(_alerts.Count - 1);
            alert.SetResult(accept && alert.Accept != null);
            return true;
        }

        private void HideAll()
        {
            foreach (var page in _modalStack.AsEnumerable().Reverse())
                SendDisappearing(page);
            _modalStack.Clear();
            if (_application?.MainPage != null) SendDisappearing(_application.MainPage);
        }

        private void Show(Page page)
        {
            Enable(page);
            // The renderer sends Appearing once the page is laid out on the screen, after the code that set it.
            _ui.Post(() =>
            {
                if (page == TopPage) SendAppearing(page);
            });
        }

        private static void SendAppearing(Page page)
        {
            page.SendAppearing();
            if (page is FlyoutPage flyout)
            {
                flyout.Detail?.SendAppearing();
                if (flyout.IsPresented) flyout.Flyout?.SendAppearing();
            }
        }

        private static void SendDisappearing(Page page)
        {
            page.SendDisappearing();
            if (page is FlyoutPage flyout)
            {
                flyout.Detail?.SendDisappearing();
                flyout.Flyout?.SendDisappearing();
            }
        }

        private void Enable(Element element)
        {
            if (element is Page page)
            {
                page.IsPlatformEnabled = true;
                Watch(page);
            }
            foreach (var child in ((IElementController)element).LogicalChildren.OfType<Page>())
                Enable(child);
        }

        private readonly ConditionalWeakTable<Page, object> _watched = new ConditionalWeakTable<Page, object>();

        /// <summary>
        /// The flyout and navigation renderers show a new detail or current page in place of the old one: the old
        /// one disappears, the new one appears when its container is on the screen.
        /// </summary>
        private void Watch(Page container)
        {
            var property = container switch
            {
                FlyoutPage => nameof(FlyoutPage.Detail),
                NavigationPage => nameof(NavigationPage.CurrentPage),
                MultiPage<Page> => nameof(MultiPage<Page>.CurrentPage),
                _ => null,
            };
            if (property == null || _watched.TryGetValue(container, out _)) return;
            _watched.Add(container, property);
            container.PropertyChanging += (_, e) =>
            {
                if (e.PropertyName == property && Inner(container) is { } old) SendDisappearing(old);
            };
            container.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != property || Inner(container) is not { } shown) return;
                Enable(shown);
                _ui.Post(() =>
                {
                    if (Inner(container) == shown && IsOnScreen(container)) SendAppearing(shown);
                });
            };
        }

        private static Page? Inner(Page container) => container switch
        {
            FlyoutPage flyout => flyout.Detail,
            NavigationPage navigation => navigation.CurrentPage,
            MultiPage<Page> multi => multi.CurrentPage,
            _ => null,
        };

        private bool IsOnScreen(Page page)
        {
            for (var shown = TopPage; shown != null; shown = Inner(shown))
                if (shown == page) return true;
            return false;
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            foreach (var alert in _alerts) alert.Result.TrySetCanceled();
            _alerts.Clear();
        }

        // The modal stack, kept by the platform as Android's does; non-modal pushes belong to a NavigationPage.
        public IReadOnlyList<Page> ModalStack => _modalStack;

        public IReadOnlyList<Page> NavigationStack => Array.Empty<Page>();

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        public Task PushModalAsync(Page page, bool animated)
        {
            if (TopPage != null) SendDisappearing(TopPage);
            _modalStack.Add(page);
            Show(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            if (_modalStack.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = _modalStack[_modalStack.Count - 1];
            _modalStack.RemoveAt(_modalStack.Count - 1);
            SendDisappearing(page);
            if (TopPage != null) Show(TopPage);
            return Task.FromResult(page);
        }

        public Task PushAsync(Page page) => throw Global();

        public Task PushAsync(Page page, bool animated) => throw Global();

        public Task<Page> PopAsync() => throw Global();

        public Task<Page> PopAsync(bool animated) => throw Global();

        public Task PopToRootAsync() => throw Global();

        public Task PopToRootAsync(bool animated) => throw Global();

        public void InsertPageBefore(Page page, Page before) => throw Global();

        public void RemovePage(Page page) => throw Global();

        private static Exception Global() =>
            new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

        private sealed class PlatformServices : IPlatformServices
        {
            private readonly FormsPlatform _platform;

            public PlatformServices(FormsPlatform platform) => _platform = platform;

            private UiThread Ui => _platform._ui;

            public bool IsInvokeRequired => !Ui.IsCurrent;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// Always Light here; on Android the theme follows the system setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Ui.Post(action);

            public Ticker CreateTicker() => new UiTicker(Ui);

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) =>
                string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

            /// <summary>Android's sizes in dp for the named font sizes.</summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small => 14,
                NamedSize.Medium => 17,
                NamedSize.Large => 22,
                NamedSize.Body => 16,
                NamedSize.Caption => 12,
                NamedSize.Header => 96,
                NamedSize.Title => 24,
                NamedSize.Subtitle => 16,
                _ => 14,
            };

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var response = await ImageHttp.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                return await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage(_platform._storageDir);

            /// <summary>
            /// Only writes the URI to the console; Android starts an activity that opens it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("[phone] opens " + uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                // Like Android's handler: the next tick is scheduled after the callback ran and asked for more.
                Timer? timer = null;
                timer = new Timer(_ => Ui.Post(() =>
                {
                    if (callback()) timer!.Change(interval, Timeout.InfiniteTimeSpan);
                    else timer!.Dispose();
                }), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }

            /// <summary>
            /// Only writes a line; Android finishes the activity.
            /// </summary>
            public void QuitApplication() => Console.WriteLine("[phone] the application asks to quit");

            /// <summary>
            /// Every native view measures 0 by 0 here, whereas Android measures the native control.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(new Size(0, 0));
        }

        /// <summary>The app's own storage (Forms keeps its image cache there): a folder in the data folder.</summary>
        private sealed class FolderStorage : IIsolatedStorageFile
        {
            private readonly string _root;

            public FolderStorage(string root) => _root = root;

            private string Full(string path) => Path.Combine(_root, path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
                Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        private sealed class UiTicker : Ticker
        {
            private readonly UiThread _ui;
            private Timer? _timer;

            public UiTicker(UiThread ui) => _ui = ui;

            protected override void EnableTimer()
            {
                _timer ??= new Timer(_ => _ui.Post(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private sealed class PhoneDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// Fixed sizes of a 1080 by 1920 screen at scale 3; Android reads them from the
            /// device's display.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        private sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            /// <summary>
            /// An empty dictionary, so Device.Styles keys find nothing here, while Android supplies
            /// those styles.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
