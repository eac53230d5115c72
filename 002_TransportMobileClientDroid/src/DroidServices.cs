/*
 * Supplies the Android side of the shared app's services: hiding the soft keyboard, one persistent
 * status-bar notification, runtime permission requests and an alarm beep. AndroidInitializer hands
 * these to the Prism container. It registers the notification manager and permission service as
 * ready-made instances built by the activity, and registers the keyboard, sound and PDF URL types
 * itself. The permission service picked by AndroidPermissionServiceFactory turns Android's
 * callback-based permission flow into a Task. RequestPermissionAsync parks a TaskCompletionSource
 * under the request code, and the activity must forward OnRequestPermissionsResult for that Task
 * to finish.
 */
using System;
using AndroidX.Core.App;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views.InputMethods;
using TransportMobileClient;
using TransportMobileClient.Annotations;
using TransportMobileClient.Droid;
using TransportMobileClient.Services;
using TransportMobileClient.Utils;
using Xamarin.Essentials;
using TransportMobileClient.ViewModels;
using NLog;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism;
using Prism.Ioc;

[assembly: Xamarin.Forms.Dependency(typeof(AndroidKeyboard))]

namespace TransportMobileClient.Droid
{
    /// <summary>
    /// Acts on whichever activity Xamarin.Essentials reports as current. It is reachable both
    /// through the Forms DependencyService attribute above and as a container singleton.
    /// </summary>
    class AndroidKeyboard : IKeyboard
    {
        static readonly NLog.ILogger Log = Logs.Get<AndroidKeyboard>();

        public void HideKeyboard()
        {
            // This can be null, and the call then only logs and returns.
            var activity = Platform.CurrentActivity;
            if (activity == null)
            {
                Log.Debug("Невозможно спрятать клавиатуру: activity is null");
                return;
            }
                
            if (activity.GetSystemService(Context.InputMethodService) is InputMethodManager imm)
            {
                // With no focused view the token is null and the hide request is still sent.
                // Clearing focus on the decor view afterwards drops focus from whatever input held
                // it.
                var token = activity.CurrentFocus?.WindowToken;
                imm.HideSoftInputFromWindow(token, HideSoftInputFlags.None);
                activity.Window?.DecorView.ClearFocus();
            }
            else
            { 
                Log.Debug("Невозможно спрятать клавиатуру: unable to get InputMethodManager");
            }
        }
    }

    /// <summary>
    /// Prism calls RegisterTypes while the App built with this initializer starts. Every resolve of
    /// the notification manager or permission service then gets the one object the activity
    /// created.
    /// </summary>
    public class AndroidInitializer : IPlatformInitializer
    {
        readonly INotificationManager _notificationManager;
        readonly IPermissionService _permissionService;

        public AndroidInitializer(INotificationManager notificationManager, IPermissionService permissionService)
        {
            _notificationManager = notificationManager;
            _permissionService = permissionService;
        }
        public void RegisterTypes(IContainerRegistry ioc)
        {
            ioc.RegisterInstance(_notificationManager);
            ioc.RegisterInstance(_permissionService);
            // Transient: each resolve makes a new stateless AndroidSoundService, while the
            // keyboard and PDF generator are shared singletons.
            ioc.Register<ISoundService, AndroidSoundService>();
            ioc.RegisterSingleton<IKeyboard, AndroidKeyboard>();
            ioc.RegisterSingleton<IPdfUrlGenerator, PdfUrlGenerator>();
        }
    }

    /// <summary>
    /// Manages one ongoing notification addressed by the Tag plus NotificationId pair. Calling
    /// ShowIcon again replaces it rather than stacking a second one, and HideIcon removes exactly
    /// that one.
    /// </summary>
    public class AndroidNotificationManager : INotificationManager, IDisposable
    {
        /// <summary>
        /// Идентификатор канала к которому привяжется всё уведомление.
        /// </summary>
        const string ChannelId = "YourTicket";
        
        /// <summary>
        /// Тег, по которому можно найти сгенерированные нами уведомления
        /// </summary>
        const string Tag = "YourTicket";
        /// <summary>
        /// Notify and Cancel must use the same Tag and id pair to reach the same notification.
        /// </summary>
        const int NotificationId = 666;
        readonly Context _context;
        readonly NotificationManager _notificationsManager;
        private static NLog.ILogger Log = Logs.Get<AndroidNotificationManager>();

        public AndroidNotificationManager(Context context)
        {
            _context = context;
            _notificationsManager = NotificationManager.FromContext(_context);
        }
        
        /// <summary>
        /// Low importance keeps the channel silent, and lights, vibration and the launcher badge
        /// are switched off too.
        /// </summary>
        public void CreateChannel()
        {
            // В Android 8.0 (API 26) был добавлен класс NotificationChannel вместо старых методов сомнительного назначения,
            // таких как setVibrate(someVibrationPattern), setSound(soundUri) и setLight(color, onMs, offMs).
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Below API 26 channels do not exist, and NotificationCompat ignores the channel
                // id passed in ShowIcon.
                return;
            }
            var channel = new NotificationChannel(ChannelId, "Ваш Билет", NotificationImportance.Low)
            {
                Description = "Ваш Билет связь с сервером",
            };
            channel.EnableLights(false);
            channel.EnableVibration(false);
            channel.SetShowBadge(false);
            _notificationsManager.CreateNotificationChannel(channel);
        }
        
        public void ShowIcon()
        {
            var notification = new NotificationCompat.Builder(_context, ChannelId)
                .SetSmallIcon(Resource.Drawable.icon_status)
                .SetContentText("Сервер на связи")
                .Build();
            // The flags are OR-ed into the built notification, so the user cannot swipe it away
            // and "clear all" leaves it in place. Only HideIcon or CancelAll removes it.
            notification.Flags |= NotificationFlags.OngoingEvent | NotificationFlags.NoClear;
            _notificationsManager.Notify(Tag, NotificationId, notification);
        }
        
        public void HideIcon()
        {
            _notificationsManager.Cancel(Tag, NotificationId);
        }

        /// <summary>
        /// Вызывается, когда приложение закрывается
        /// </summary>
        public void Dispose()
        {
            try
            {
                // CancelAll removes every notification this app has posted, not just the status
                // icon. Any failure is logged and swallowed so that shutdown goes on, and the
                // object stays usable afterwards.
                _notificationsManager.CancelAll();
            }
            catch (Exception e)
            {
                Log.Error(e, "Не удалось спрятать все нотификации");
            }
        }
    }

    /// <summary>
    /// Создает экземпляр IAndroidPermissionService, подходящий для текущей версии API-уровня.
    /// </summary>
    static class AndroidPermissionServiceFactory
    {
        /// <summary>
        /// API 23 and later need runtime requests. Older versions get the stub, which reports every
        /// permission as granted.
        /// </summary>
        public static IAndroidPermissionService Create(Activity mainActivity)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                return new AndroidPermissionService_ApiM(mainActivity);

            return new AndroidPermissionService();
        }
    }
    
    /// <summary>
    /// Each PermissionType maps to one Android permission string and a fixed request code. A
    /// pending request is kept by its code until the activity forwards the result.
    /// </summary>
    class AndroidPermissionService_ApiM: IAndroidPermissionService
    {
        static readonly NLog.ILogger Log = Logs.Get<AndroidPermissionService_ApiM>();

        class PermInfo
        {
            public string PermStr { get; }
            public int RequestCode { get; }

            public PermInfo(string permStr, int requestCode)
            {
                PermStr = permStr;
                RequestCode = requestCode;
            }
        }   

        class RequestTask
        {
            public string PermStr { get; }
            public TaskCompletionSource<bool> TaskSource { get; } = new TaskCompletionSource<bool>();

            public RequestTask(string permStr)
            {
                PermStr = permStr;
            }
        }

        /// <summary>
        /// Only ReceiveSms is mapped, so GetPermInfo's indexer throws KeyNotFoundException for any
        /// other PermissionType in every public method.
        /// </summary>
        readonly Dictionary<PermissionType, PermInfo> _permInfos = new Dictionary<PermissionType, PermInfo>
        {
            { PermissionType.ReceiveSms, new PermInfo(Manifest.Permission.ReceiveSms, 9000) },
        };

        PermInfo GetPermInfo(PermissionType p) => _permInfos[p];

        readonly Activity _mainActivity;

        /// <summary>
        /// An entry lives from RequestPermissionAsync until its result arrives in
        /// OnRequestPermissionsResult.
        /// </summary>
        readonly Dictionary<int, RequestTask> _requestTasks = new Dictionary<int, RequestTask>();

        public AndroidPermissionService_ApiM(Activity mainActivity)
        {
            _mainActivity = mainActivity;
        }

        public bool IsGranted(PermissionType p)
        {
            var pi = GetPermInfo(p);
            return _mainActivity.CheckSelfPermission(pi.PermStr) == Permission.Granted;
        }

        public bool ShouldShowRequestPermissionRationale(PermissionType p)
        {
            var pi = GetPermInfo(p);
            return _mainActivity.ShouldShowRequestPermissionRationale(pi.PermStr);
        }

        public Task<bool> RequestPermissionAsync(PermissionType p)
        {
            var pi = GetPermInfo(p);
            Log.Debug("Permission request: {0} {1}", pi.PermStr, pi.RequestCode);
            // This only starts the system dialog. The answer comes back later through the activity
            // callback, which finds the pending entry by this request code.
            _mainActivity.RequestPermissions(new[] { pi.PermStr }, pi.RequestCode);
            var rt = new RequestTask(pi.PermStr);
            // The code is fixed per permission, so asking twice for ReceiveSms before the first
            // answer arrives makes Add throw on the duplicate key.
            _requestTasks.Add(pi.RequestCode, rt);
            return rt.TaskSource.Task;
        }

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Results for codes this service did not issue, such as the activity's own
            // notification request with code 0, are logged and dropped.
            if (!_requestTasks.TryGetValue(requestCode, out var rt))
            {
                Log.Warn("Can't find request task with requestCode=" + requestCode);
                return;
            }

            // The entry is removed before the Task completes. A continuation that runs inline from
            // SetResult can therefore request again without hitting the duplicate key.
            _requestTasks.Remove(requestCode);
            var granted = IsGranted(rt.PermStr, permissions, grantResults);
            Log.Debug("Permission rq result: {0} {1} {2}", rt.PermStr, requestCode, granted);
            rt.TaskSource.SetResult(granted);
        }

        /// <summary>
        /// Matches the permission by position. For example, permissions [RECEIVE_SMS] with
        /// grantResults [Granted] gives index 0 and returns true. An empty array gives false.
        /// </summary>
        static bool IsGranted(string perm, string[] permissions, Permission[] grantResults)
        {
            if (permissions.Length == 0 || grantResults.Length == 0) return false;

            var ind = System.Array.IndexOf(permissions, perm);
            // The bounds check covers grantResults being shorter than permissions.
            return ind >= 0 && ind < grantResults.Length && grantResults[ind] == Permission.Granted;
        }
    }

    /// <summary>
    /// Временная реализация на случай работы в Android версии меньше 6.0 (API уровень 23)
    /// </summary>
    class AndroidPermissionService : IAndroidPermissionService
    {
        /// <summary>
        /// Stub for API levels below 23: every query reports granted, and requests finish at once
        /// with true.
        /// </summary>
        public bool IsGranted(PermissionType p)
        {
            return true;
        }

        public bool ShouldShowRequestPermissionRationale(PermissionType p)
        {
            return false;
        }

        public Task<bool> RequestPermissionAsync(PermissionType p)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// This service never issues requests, so there are no results to route.
        /// </summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }

    class AndroidSoundService : ISoundService
    {
        /// <summary>
        /// Plays a 200 ms tone on the alarm stream at volume 100 (the top of ToneGenerator's 0–100
        /// range), and only when the ringer is in normal mode. Silent and vibrate modes stay quiet.
        /// </summary>
        public Task Beep()
        {
            if (AudioManager.FromContext(Application.Context).RingerMode == RingerMode.Normal)
                using (var toneGen = new ToneGenerator(Stream.Alarm, 100))
                {
                    toneGen.StartTone(Tone.CdmaAlertCallGuard, 200);
                }

            // The Task is already complete on return, so nothing waits for the tone.
            return Task.CompletedTask;
        }

        /// <summary>
        /// The Beep Task is discarded because it has already completed.
        /// </summary>
        public void TicketVerified() => Beep();
    }
}
