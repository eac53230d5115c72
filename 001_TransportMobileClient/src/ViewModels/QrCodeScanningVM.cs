/*
 * Shows a scanning screen and returns its result through a TaskCompletionSource that the caller
 * passes in, and that the caller awaits. Initialize must run before any other member, because it
 * stores that source and the display texts. A scanned code completes the source and navigates
 * back. Destroy completes the source with null when the page is left without a scan.
 */
using System.Threading.Tasks;
using ZXing;
using Prism.Commands;
using Prism.Navigation;
using System.Windows.Input;

namespace TransportMobileClient.ViewModels
{
    /// <summary>
    /// Texts shown above and below the scanner, passed under the "Params" key.
    /// </summary>
    internal class QrCodeScanningVmParams
    {
        public string TopText { get; init; }
        public string BottomText { get; init; }
    }

    public class QrCodeScanningVM : ViewModelBase, IInitialize, IDestructible
    {
        private TaskCompletionSource<string> _awaitedQrCode;
        private QrCodeScanningVmParams _ps;

        private string _topText;
        private string _bottomText;

        public QrCodeScanningVM(CommonServices commonServices) : base(commonServices)
        {
        }

        public void Initialize(INavigationParameters parameters)
        {
            _awaitedQrCode = parameters.GetValue<TaskCompletionSource<string>>("AwaitedQrCode");
            _ps = parameters.GetValue<QrCodeScanningVmParams>("Params");
            TopText = _ps.TopText;
            BottomText = _ps.BottomText;
        }

        public void Destroy()
        {
            // TrySetResult does nothing if a scanned code has already completed the task, so the
            // caller still receives that code and not null.
            _awaitedQrCode.TrySetResult(null);
        }

        public string TopText
        {
            get => _topText;
            private set => SetProperty(ref _topText, value);
        }

        public string BottomText
        {
            get => _bottomText;
            private set => SetProperty(ref _bottomText, value);
        }

        public ICommand QrCodeScannedCmd => new DelegateCommandAsync<string>(OnQrCodeScanned);

        private async Task OnQrCodeScanned(string qrcode)
        {
            _awaitedQrCode.TrySetResult(qrcode);
            await Navigation.GoBackAsync();
        }
    }
}
