/*
 * Gets a QR code string from the camera. It first makes sure camera permission is granted, asking
 * the user if needed. It then picks a scanner by platform: a navigated scanning page on Android,
 * the ZXing full-screen scanner elsewhere. If permission is refused it shows an error dialog and
 * returns null.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Prism.Navigation;
using TransportMobileClient.Utils;
using TransportMobileClient.ViewModels;
using Xamarin.Essentials;
using ZXing.Mobile;

namespace TransportMobileClient.Services.Scanner
{
    public class BarcodeScanner : IBarcodeScanner
    {
        private static readonly ILogger Log = Logs.Get<BarcodeScanner>();

        private readonly ISoundService _sound;
        private readonly IAppDialogService _dialog;
        private readonly IDevice _device;
        private readonly INavigationService _navigation;

        public BarcodeScanner(ISoundService sound, IAppDialogService dialog, IDevice device, INavigationService navigation)
        {
            _sound = sound;
            _dialog = dialog;
            _device = device;
            _navigation = navigation;
        }

        public async Task<string> ScanQR()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            // The prompt appears only when permission is not already granted, so a user who
            // allowed the camera earlier is not asked again.
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }

            if (status == PermissionStatus.Granted)
            {
                return await ShowScanner();
            }

            // Any status other than Granted, such as Denied or Restricted, ends here.
            Log.Debug($"Camera permission status is {status}");
            await _dialog.ShowError("Для сканирования QR-кода необходимо разрешить приложению доступ к камере");
            return null;
        }

        private async Task<string> ShowScanner()
        {
            if (_device.IsAndroidPlatform)
            {
                return await ShowAndroidScanner();
            }

            return await ShowZXingScanner();
        }

        private async Task<string> ShowZXingScanner()
        {
            var scanner = new MobileBarcodeScanner
            {
                FlashButtonText = "Фонарик",
                CancelButtonText = "Назад",
                TopText = "Поднесите телефон к описанию маршрута",
                BottomText = "Отсканируйте QR-код маршрута"
            };

            // The scan is limited to the QR format, and TryHarder makes ZXing spend more effort
            // decoding each frame.
            var scanningOptions = new MobileBarcodeScanningOptions
            {
                PossibleFormats = {ZXing.BarcodeFormat.QR_CODE},
                TryHarder = true
            };

            var result = await scanner.Scan(scanningOptions);
            // A null result is passed on as null, with no beep.
            if (result == null)
            {
                return null;
            }

            // The beep sounds only when text was read, so an empty result is returned silently.
            if (!string.IsNullOrEmpty(result.Text))
            {
                await _sound.Beep();
            }

            return result.Text;
        }
        
        private Task<string> ShowAndroidScanner()
        {
            // On Android the method returns whatever the scanning page's navigation result gives,
            // without the beep used on the ZXing path.
            return _navigation.ShowQrScanning(new QrCodeScanningVmParams()
            {
                TopText = "Поднесите телефон к описанию маршрута",
                BottomText = "Отсканируйте QR-код маршрута"
            });
        }
    }
}
