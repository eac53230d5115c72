/*
 * A single-instance, portrait-only launcher activity that hosts the Xamarin.Forms app and passes
 * Android callbacks into it. OnCreate fixes the startup order. Logging comes first, then the theme
 * and base.OnCreate, then the notification and permission objects and library setup. Last comes
 * the App built around AndroidInitializer, which puts those objects in the container. Once the App
 * is loaded, the SMS receiver is registered and the notification channel is created. Permission
 * results are fanned out to three handlers. Stopping cancels notifications and destroying
 * unregisters the receiver.
 */
using System;
using System.IO;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using Android;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using FFImageLoading.Forms.Platform;
using Xamarin.Essentials;
using TransportMobileClient;
using TransportMobileClient.Annotations;
using TransportMobileClient.Droid;
using TransportMobileClient.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing.Mobile;
using NLog;
using Prism.Ioc;
using ZXing.Net.Mobile.Android;
using Platform = Xamarin.Essentials.Platform;

namespace TransportMobileClient.Droid
{
    /// <summary>
    /// Lets http and https links with the given host and path prefix open this activity. The second
    /// filter asks Android to verify the app link for its host.
    /// </summary>
    [Android.App.IntentFilter(new[] { Intent.ActionView },
        DataSchemes = new[] { "http", "https" },
        DataHost = "onelink.to",
        DataPathPrefix = "/xpcv64",
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }
    )]
    [Android.App.IntentFilter(new[] { Intent.ActionView },
        DataSchemes = new[] { "http", "https" },
        DataHost = "mobileapp.example",
        DataPathPrefix = "/app",
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        AutoVerify = true)
    ]
    [Activity(
        Label = "Ваш Билет",
        Icon = "@mipmap/ic_launcher",
        Theme = "@style/SplashScreen",
        MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait,
        LaunchMode = LaunchMode.SingleInstance)]
    [UsedImplicitly]
    public class MainActivity : FormsAppCompatActivity
    {
        // Set in OnCreate and used by the later overrides; only OnStop and OnDestroy check them
        // for null.
        NLog.ILogger _log;
        AndroidNotificationManager _notificationManager;
        IAndroidPermissionService _permissionService;
        SmsReceiver _smsReceiver;
        App _app;

		protected override void OnCreate(Bundle bundle)
        {
            // Night mode is forced off and logging is set up before anything else, so later steps
            // can log to the folder from GetLogsDir.
            AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightNo;
            App.InitLogging(GetLogsDir());

            _log = Logs.Get<MainActivity>();
            DisableFontScale();
            using (ExecTimer.Start(t => _log.Debug($"OnCreate() elapsed={t.ElapsedMs}ms")))
            {
                _log.Debug("OnCreate(): begin");
                // The tab bar and toolbar layouts must be set before base.OnCreate, which the
                // Forms activity uses to build them.
                TabLayoutResource = Resource.Layout.Tabbar;
                ToolbarResource = Resource.Layout.Toolbar;

                // Switches from the SplashScreen theme named in the Activity attribute to the main
                // theme before the base call builds any view.
                SetTheme(Resource.Style.MainTheme);
                base.OnCreate(bundle);
                
                _log.Debug("OnCreate(): after base.OnCreate()");

                // These are built before the App because AndroidInitializer registers these exact
                // instances in the container.
                _notificationManager = new AndroidNotificationManager(this);
                _permissionService = AndroidPermissionServiceFactory.Create(this);

                // Initialising Xamarin.Essentials here makes Platform.CurrentActivity available,
                // which AndroidKeyboard relies on.
                Platform.Init(this, bundle);

                ZXing.Net.Mobile.Forms.Android.Platform.Init();
                
                MobileBarcodeScanner.Initialize(Application);
                
                Forms.Init(this, bundle);
                CachedImageRenderer.Init(true);
                CachedImageRenderer.InitImageViewHandler();
                _app = new App(new AndroidInitializer(_notificationManager, _permissionService));

                _log.Debug("OnCreate(): before LoadApplication()");
                LoadApplication(_app);
                _log.Debug("OnCreate(): after LoadApplication()");

                // SmsReceiver publishes to the app's events, which it takes in its constructor, so it
                // is registered here, once the app exists; it hears SMS only once RECEIVE_SMS is granted.
                _smsReceiver = new SmsReceiver(_app.Container.Resolve<TransportMobileClient.Events.IEvents>());
                RegisterReceiver(_smsReceiver, new IntentFilter(SmsReceiver.IntentAction));

                // The channel must exist before ShowIcon posts to it on Android 8 and later.
                _notificationManager.CreateChannel();
                // On Android 13 and above the status icon also needs POST_NOTIFICATIONS, granted at run time.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                    RequestPermissions(new[] { Manifest.Permission.PostNotifications }, 0);
                _log.Debug("OnCreate(): end");
            }
        }

        protected override void OnNewIntent(Android.Content.Intent intent)
        {
            try
            {
                // If ToUri throws a Java exception, the fallback logs the action and data instead,
                // and the intent is still passed to the base class.
                _log.Debug("OnNewIntent(): " + intent.ToUri(0));
            }
            catch (Java.Lang.Exception e)
            {
                _log.Error(e, "OnNewIntent(): " + intent.Action + " " + intent.DataString);
            }

            base.OnNewIntent(intent);
        }
        
        // Forces a font scale of 1 and recomputes ScaledDensity as Density × 1, e.g. 2.75 × 1 =
        // 2.75. This makes sp units match dp whatever text size the user has chosen.
        void DisableFontScale()
        {
            var configuration = Resources.Configuration;
            configuration.FontScale = 1;
            var metrics = new DisplayMetrics();
            WindowManager.DefaultDisplay.GetMetrics(metrics);
            metrics.ScaledDensity = configuration.FontScale * metrics.Density;
            BaseContext.Resources.UpdateConfiguration(configuration, metrics);
        }

        string GetLogsDir()
        {
            // Prefers the app's external Documents folder. When that is null or missing it falls
            // back to internal FilesDir, and logs go into its Logs subfolder.
            var sdcard = GetExternalFilesDir(Android.OS.Environment.DirectoryDocuments);
            if (sdcard == null || !sdcard.Exists())
                sdcard = FilesDir;
            return System.IO.Path.Combine(sdcard.AbsolutePath, "Logs");
        }

        protected override void OnStop()
        {
            // This runs every time the activity leaves the screen, so the status icon and all
            // other app notifications are cleared then, not only at exit.
            _notificationManager?.Dispose();
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            // The receiver is null when OnCreate stopped before registering it, and unregistering
            // a receiver that was never registered would throw.
            if (_smsReceiver != null)
                UnregisterReceiver(_smsReceiver);
            base.OnDestroy();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Every result goes to all three handlers, and the permission service ignores codes it
            // did not issue, such as 0.
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            _permissionService.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override void OnBackPressed()
        {
            // While the app reports a dialog as shown, Back is consumed and does nothing.
            if (_app.IsDialogShown())
                return;
            base.OnBackPressed();
        }
    }
}
