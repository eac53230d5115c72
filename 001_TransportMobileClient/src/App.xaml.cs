/*
 * Runs the Prism/DryIoc application: at registration it opens the SQLite store and registers it
 * together with the app itself, and at start it builds the XAML resources, starts a debug-only
 * HTTP admin service and navigates to the first page. A failure in InitializeComponent is caught
 * and passed to the navigator instead of ending start-up. OnSleep and OnResume pause and resume
 * the background task manager, and OnSleep also stops the admin service. The static logger
 * discards messages until InitLogging loads the embedded NLog configuration, so error paths fall
 * back to the console while error logging is off.
 */
using NLog;
using Prism;
using Prism.DryIoc;
using Prism.Ioc;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;
using TransportMobileClient.Views;
using Xamarin.Essentials;
using TransportMobileClient.Services;
using TransportMobileClient.Services.Workers;
using TransportMobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient
{
    public partial class App : PrismApplication, IApp
    {
        /// <summary>
        /// Stays a null logger until InitLogging replaces it, so anything logged earlier is
        /// discarded.
        /// </summary>
        private static ILogger Log = LogManager.CreateNullLogger();

        /// <summary>
        /// Set once by InitLogging; a non-empty value makes later InitLogging calls return early.
        /// </summary>
        public static string? LogsDir { get; private set; }

        /// <summary>
        /// Version.Parse throws during construction if the platform version string is not in
        /// numeric form, e.g. "1.2.3" parses but "1.2-beta" does not.
        /// </summary>
        public Version Version { get; } = Version.Parse(AppInfo.VersionString);

        /// <summary>
        /// Assigned only when InitHttpAdminService runs, which happens only in DEBUG builds;
        /// otherwise it stays null, hence the null-conditional call in OnSleep.
        /// </summary>
        private HttpAdministrationService? _httpAdminService;

        public App(IPlatformInitializer initializer) : base(initializer)
        {
            // The `as` cast yields null for a thrown object that is not an Exception, and
            // ProcessUnhandledException ignores null.
            AppDomain.CurrentDomain.UnhandledException += (_, args) => ProcessUnhandledException(args.ExceptionObject as Exception);
            TaskScheduler.UnobservedTaskException += (_, args) => ProcessUnhandledException(args.Exception);
            PageAppearing += (_, page) => Log.Debug("Page -> " + page.GetType().Name);
        }

        public string VersionName => AppInfo.VersionString;

        public string VersionCode => AppInfo.BuildString;


        /// <summary>
        /// Ends the process at once, without OnSleep or any other shutdown step.
        /// </summary>
        public void Kill()
        {
            Process.GetCurrentProcess().Kill();
        }

        protected override void RegisterTypes(IContainerRegistry ioc)
        {
            // A registered IApp means this method already ran; returning early keeps the database
            // from being opened and the services from being registered a second time.
            if (ioc.IsRegistered<IApp>())
            {
                Log.Warn("RegisterTypes called second time");
                return;
            }

            // Opened before any registration, so a database failure stops registration completely.
            var storage = InitDatabase();
            ioc.RegisterInstance(storage);
            ioc.RegisterInstance<IApp>(this);
            ioc.RegisterTypes();
        }

        /// <summary>
        /// Left empty; component initialisation and first navigation are done in OnStart.
        /// </summary>
        protected override void OnInitialized()
        {
        }
        
        protected override void OnStart()
        {
            if (DesignMode.IsDesignModeEnabled) return;
            // Holds any InitializeComponent failure so that navigation can still show it instead
            // of the app crashing.
            Exception? initException = null;
            try
            {
                using (ExecTimer.Start(t => Console.WriteLine($"InitializeComponent() elapsed={t.ElapsedMs}ms")))
                {
                    InitializeComponent();
                }
            }
            catch (Exception e)
            {
                // While the null logger is still active, error logging is off, so the exception is
                // written to stderr instead.
                if (Log.IsErrorEnabled) Log.Error(e);
                else Console.Error.WriteLine(e);
                initException = e;
            }

            // Compiled away in builds without DEBUG because of the Conditional attribute.
            InitHttpAdminService();
            NavigateToFirstPage(initException);
        }

        protected override void OnResume()
        {
            Log.Trace("OnResume()");
            base.OnResume();
            // Undoes the Pause from OnSleep on the singleton actor.
            Container.Resolve<IBackgroundTaskManagerActor>().Resume();
        }
        
        protected override void OnSleep()
        {
            Log.Trace("OnSleep()");
            base.OnSleep();
            _httpAdminService?.StopSafe();
            Container.Resolve<IBackgroundTaskManagerActor>().Pause();
        }

        public static void InitLogging(string logsDir)
        {
            if (LogsDir.IsNotNullNorEmpty()) return; // Не трогать лог инициализированный в тестах
            LogsDir = logsDir;
            using (ExecTimer.Start(t => Log.Debug($"InitLogging() elapsed={t.ElapsedMs}ms")))
            {
                // The embedded config is read as text and %logs_dir% is replaced before parsing,
                // so the file targets write under logsDir.
                var cfgString = GetEmbeddedResourceStream(typeof(App), "NLog.config").Replace("%logs_dir%", logsDir);
                LogManager.Configuration = new NLog.Config.XmlLoggingConfiguration(new StringReader(cfgString), null);

                Log = Logs.Get<App>();
                Log.Info("--- APP VERSION " + AppInfo.VersionString + " (" + AppInfo.BuildString + ") ---");
            }
        }

        private static SqliteStorage InitDatabase()
        {
            using (ExecTimer.Start(t => Console.WriteLine($"InitDatabase() elapsed={t.ElapsedMs}ms")))
            {
                try
                {
                    var dataDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    var dbPath = Path.Combine(dataDir, "data.db");
                    // Must run before OpenAt, because it tests whether the database file exists; a
                    // missing file clears the user data store.
                    ClearUserDataForNewDb(dbPath);
                    // Blocks on the async open; a failure surfaces as an AggregateException from
                    // Result.
                    return SqliteStorage.OpenAt(dbPath, trace: false).Result;
                }
                catch (Exception e)
                {
                    Log.Fatal(e, "DB initialization failed");
                    // Rethrown after logging, so RegisterTypes and start-up fail without storage.
                    throw;
                }
            }
        }

        private static void ClearUserDataForNewDb(string dbPath)
        {
            if (!File.Exists(dbPath))
            {
                Log.Debug("Clearing user data store for new DB");
                UserDataStorage.ClearAll();
            }
        }

        [Conditional("DEBUG")]
        private void InitHttpAdminService()
        {
            try
            {
                _httpAdminService = Container.Resolve<HttpAdministrationService>();
                var filesDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                _httpAdminService.Start(filesDir, LogsDir);
            }
            catch (Exception e)
            {
                Log.Error(e, "Can't start HttpAdministrationService");
            }
        }

        /// <summary>
        /// async void, so OnStart does not wait for navigation to finish.
        /// </summary>
        private async void NavigateToFirstPage(Exception? initException)
        {
            using (ExecTimer.Start(t => Log.Debug($"NavigateToFirstPage() elapsed={t.ElapsedMs}ms")))
            {
                var firstPageNavigator = Container.Resolve<FirstPageNavigator>();
                if (initException != null)
                {
                    await firstPageNavigator.WhenException(initException);
                    return;
                }

                var storage = Container.Resolve<IUserDataStorage>();
                await firstPageNavigator.WhenNormal(storage);
            }
        }

        /// <summary>
        /// Returns the resource's UTF-8 text, not a stream, and times the read.
        /// </summary>
        private static string GetEmbeddedResourceStream(Type assembly, string resourceFileName)
        {
            using (ExecTimer.Start(t => Console.WriteLine($"GetEmbeddedResourceStream() elapsed={t.ElapsedMs}ms")))
            {
                return ResourceHelper.GetResourceUtf8(assembly, resourceFileName);
            }
        }

        private static void ProcessUnhandledException(Exception? ex)
        {
            if (ex == null) return;
            if (Log.IsErrorEnabled) Log.Error(ex);
            else Console.Error.WriteLine(ex);
        }

        public bool IsDialogShown()
        {
            // Reads the shared state of the singleton dialog service.
            var dialogs = Container.Resolve<IAppDialogService>();
            return dialogs.IsDialogShown;
        }
    }
}
