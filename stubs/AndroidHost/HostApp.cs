// Stand-in for the Android head (002 MainActivity.cs): starts the app as MainActivity.OnCreate does, on one UI
// thread, and runs the text screen's commands on it. Tests start the app through HostApp.Start the same way.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Prism.Ioc;
using TransportMobileClient;
using TransportMobileClient.Events;
using Xamarin.Forms;

namespace AndroidHost
{
    public sealed class HostApp : IDisposable
    {
        private readonly UiThread _ui = new UiThread();
        private readonly PhoneNotificationManager _notificationManager = new PhoneNotificationManager();
        private readonly FormsPlatform _platform;
        private readonly TextScreen _screen;
        private bool _stopped;

        // TicketQrCodePage.xaml names ZXing.Common in zxing.portable, the assembly ZXing.Net.Mobile brings on the phone;
        // here the served ZXing.Net holds it, as assembly zxing.
        static HostApp() => AppDomain.CurrentDomain.AssemblyResolve += (_, e) =>
            new AssemblyName(e.Name).Name == "zxing.portable" ? typeof(ZXing.Common.EncodingOptions).Assembly : null;

        private HostApp()
        {
            _platform = new FormsPlatform(_ui);
            _screen = new TextScreen(_platform);
        }

        public App App { get; private set; } = null!;

        /// <summary>The page the user sees (inside flyout and navigation pages, the newest modal page first).</summary>
        public Page? CurrentPage => Invoke(() => _screen.CurrentPage);

        public object? CurrentViewModel => Invoke(() => _screen.CurrentPage?.BindingContext);

        /// <summary>
        /// Starts the app with its data (data.db, secure storage, logs/) in dataDir and the ServerClient's requests
        /// sent to serverUrl, then waits until the start has settled. Xamarin.Forms is static: one at a time per
        /// process; a later start needs its own data folder.
        /// </summary>
        public static HostApp Start(string dataDir, string serverUrl)
        {
            dataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(dataDir);
            // App.InitDatabase and the secure storage keep their files in MyDocuments, on Linux XDG_DOCUMENTS_DIR.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", dataDir);
            var host = new HostApp();
            host.Invoke(() => host.Create(dataDir, new Uri(serverUrl)));
            host.WaitIdle();
            // The first commands refer to the screen as it is shown after the start.
            host.Show();
            return host;
        }

        private void Create(string dataDir, Uri serverUrl)
        {
            App.InitLogging(Path.Combine(dataDir, "logs"));
            _platform.Init(new[] { typeof(App).Assembly }, Path.Combine(dataDir, "files"));
            App = new App(new HostInitializer(_notificationManager, new PhonePermissionService(),
                new ServerHttpClientFactory(serverUrl)));
            _platform.Load(App);
            // The activity's start, after OnCreate.
            App.SendStart();
        }

        public T Invoke<T>(Func<T> function) => _ui.Invoke(function);

        public void Invoke(Action action) => _ui.Invoke(action);

        /// <summary>Prints the screen as the text screen shows it.</summary>
        public string Show() =>
            (_stopped ? "(the app is in the background: resume brings it back)" + Environment.NewLine : "") + Invoke(_screen.Render);

        /// <summary>
        /// Runs one text-screen command (tap N, type N TEXT, toggle N, back, alert yes|no, scan TEXT, navigate N URL,
        /// sms TEXT, sleep, resume, wait SECONDS, show) and returns what it printed and the screen after it; null for quit.
        /// </summary>
        public string? Command(string line)
        {
            var parts = line.Trim().Split(' ', 2);
            var verb = parts[0];
            var argument = parts.Length > 1 ? parts[1].Trim() : "";
            var message = "";
            switch (verb)
            {
                case "":
                case "show":
                    break;
                case "quit":
                    return null;
                case "wait":
                    if (!double.TryParse(argument, System.Globalization.NumberStyles.Float,
                            System.Globalization.CultureInfo.InvariantCulture, out var seconds))
                        message = "usage: wait SECONDS";
                    else Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    break;
                case "sleep":
                    Invoke(Stop);
                    break;
                case "resume":
                    _stopped = false;
                    Invoke(App.SendResume);
                    break;
                case "back":
                    message = Invoke(Back);
                    break;
                case "scan":
                    message = Invoke(() =>
                    {
                        _screen.Render();
                        return _screen.ScanTarget is { } index
                            ? _screen.Execute("scan", index + " " + argument)
                            : "no QR camera preview on the screen";
                    });
                    break;
                case "sms":
                    // SmsReceiver's part: a received SMS published with TEXT as its body.
                    Invoke(() => App.Container.Resolve<IEvents>().Publish(new SmsReceivedEvent(argument, "", "")));
                    break;
                case "tap":
                case "type":
                case "toggle":
                case "navigate":
                case "alert":
                    message = Invoke(() => _screen.Execute(verb, argument));
                    break;
                default:
                    message = "unknown command: " + verb +
                              " (tap N, type N TEXT, toggle N, back, alert yes|no, scan TEXT, navigate N URL, sms TEXT, sleep, resume, wait SECONDS, show, quit)";
                    break;
            }

            WaitIdle();
            return (message.Length > 0 ? message + Environment.NewLine : "") + Show();
        }

        /// <summary>The hardware back button as MainActivity.OnBackPressed and the Forms platform pass it on.</summary>
        private string Back()
        {
            if (_platform.Alerts.Count > 0)
            {
                _platform.AnswerAlert(false);
                return "";
            }

            if (App.IsDialogShown()) return "back: a dialog is open, the back button is swallowed";
            // The open flyout menu (a drawer) takes the back button first and closes.
            if (TextScreen.FindFlyout(_platform.TopPage) is { IsPresented: true } flyout)
            {
                flyout.IsPresented = false;
                return "";
            }
            if (_platform.TopPage?.SendBackButtonPressed() == true) return "";
            // Nothing handled it: Android closes the activity, which stops it.
            Stop();
            return "back: not handled, the activity closes and the app sleeps (resume brings it back)";
        }

        /// <summary>The activity's stop: MainActivity.OnStop removes the notifications, then the app sleeps.</summary>
        private void Stop()
        {
            _stopped = true;
            _notificationManager.Dispose();
            App.SendSleep();
        }

        /// <summary>
        /// Waits until the app has been quiet for a moment (at most 10 s): the UI thread idle, no server request
        /// open and next to no processor time used (work on other threads, such as making a key, counts as busy).
        /// </summary>
        public void WaitIdle()
        {
            var quiet = TimeSpan.FromMilliseconds(200);
            var stopwatch = Stopwatch.StartNew();
            var samples = new Queue<(TimeSpan At, TimeSpan Processor)>();
            while (stopwatch.Elapsed < TimeSpan.FromSeconds(10))
            {
                var now = (stopwatch.Elapsed, ProcessorTime());
                samples.Enqueue(now);
                while (samples.Count > 1 && now.Elapsed - samples.Peek().At > quiet) samples.Dequeue();
                var (at, processor) = samples.Peek();
                var calm = now.Elapsed - at >= quiet * 0.75 && now.Item2 - processor < quiet / 10;
                if (calm && _ui.IsIdleFor(quiet) && ServerHttpClientFactory.RequestsInFlight == 0) return;
                Thread.Sleep(20);
            }
        }

        private static TimeSpan ProcessorTime()
        {
            using var process = Process.GetCurrentProcess();
            return process.TotalProcessorTime;
        }

        /// <summary>Waits until the condition, checked on the UI thread, holds; false after the timeout.</summary>
        public bool WaitFor(Func<bool> condition, TimeSpan timeout)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!Invoke(condition))
            {
                if (stopwatch.Elapsed > timeout) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>The activity's stop (the app sleeps, its workers pause), then the UI thread ends.</summary>
        public void Dispose()
        {
            try
            {
                Invoke(() => App?.SendSleep());
                // The workers pause on their own threads; an app started next in this process must not meet them.
                WaitIdle();
                Invoke(_platform.Dispose);
            }
            finally
            {
                _ui.Dispose();
            }
        }
    }
}
