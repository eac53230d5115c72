// Stand-in for the Android head's AndroidInitializer (002 DroidServices.cs) and the device services it registers:
// each service prints what the phone would do. It also registers the HTTP client factory that sends the
// ServerClient's requests to the stub server.
using System;
using System.Net;
using System.Threading.Tasks;
using Prism;
using Prism.Ioc;
using Server.Client;
using TransportMobileClient.Services;
using TransportMobileClient.Utils;

namespace AndroidHost
{
    public class HostInitializer : IPlatformInitializer
    {
        readonly INotificationManager _notificationManager;
        readonly IPermissionService _permissionService;
        readonly IHttpClientFactory _httpClientFactory;

        public HostInitializer(INotificationManager notificationManager, IPermissionService permissionService,
            IHttpClientFactory httpClientFactory)
        {
            _notificationManager = notificationManager;
            _permissionService = permissionService;
            _httpClientFactory = httpClientFactory;
        }

        public void RegisterTypes(IContainerRegistry ioc)
        {
            ioc.RegisterInstance(_notificationManager);
            ioc.RegisterInstance(_permissionService);
            ioc.Register<ISoundService, PhoneSoundService>();
            ioc.RegisterSingleton<IKeyboard, PhoneKeyboard>();
            ioc.RegisterSingleton<IPdfUrlGenerator, PhonePdfUrlGenerator>();
            ioc.RegisterInstance(_httpClientFactory);
        }
    }

    static class Phone
    {
        public static void Say(string what) => Console.WriteLine("[phone] " + what);
    }

    public class PhoneNotificationManager : INotificationManager, IDisposable
    {
        public void ShowIcon() => Phone.Say("status icon shown: Сервер на связи");

        public void HideIcon() => Phone.Say("status icon hidden");

        /// <summary>The activity's stop removes the status icon and all of the app's notifications.</summary>
        public void Dispose() => Phone.Say("all notifications removed");
    }

    public class PhonePermissionService : IPermissionService
    {
        public bool IsGranted(PermissionType p) => true;

        public bool ShouldShowRequestPermissionRationale(PermissionType p) => false;

        public Task<bool> RequestPermissionAsync(PermissionType p)
        {
            Phone.Say($"permission {p} granted");
            return Task.FromResult(true);
        }
    }

    class PhoneSoundService : ISoundService
    {
        public Task Beep()
        {
            Phone.Say("beep");
            return Task.CompletedTask;
        }

        public void TicketVerified() => Beep();
    }

    class PhoneKeyboard : IKeyboard
    {
        public void HideKeyboard() => Phone.Say("keyboard hidden");
    }

    class PhonePdfUrlGenerator : IPdfUrlGenerator
    {
        public string GetUrlFor(string resourceName)
        {
            // As 002's PdfUrlGenerator: the PDF viewer page bundled with the Android head, given the file.
            var url = $"file:///android_asset/pdfjs/web/viewer.html?file={WebUtility.UrlEncode(resourceName)}";
            Phone.Say("PDF viewer opens " + url);
            return url;
        }
    }
}
