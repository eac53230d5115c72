// Stand-in for ZXing.Net.Mobile's full-screen camera scanner, written from the project's callers
// (Services/Scanner/BarcodeScanner.cs, reached only off Android). This machine has no camera: Scan shows the
// scanner's texts on the console and ends as a scan the user backs out of, with no result.
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public string FlashButtonText { get; set; }

        public string CancelButtonText { get; set; }

        public string TopText { get; set; }

        public string BottomText { get; set; }

        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            var formats = string.Join(", ", (options?.PossibleFormats ?? Enumerable.Empty<BarcodeFormat>()).Select(format => format.ToString()));
            Console.WriteLine($"[camera] scanner for {formats}: {TopText} / {BottomText} [{FlashButtonText}] [{CancelButtonText}]");
            Console.WriteLine($"[camera] no camera on this machine: {CancelButtonText}");
            return Task.FromResult<Result>(null);
        }
    }
}
