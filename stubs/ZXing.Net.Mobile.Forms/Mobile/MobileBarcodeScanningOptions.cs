// Stand-in for ZXing.Net.Mobile's scanning options, written from the project's callers (Services/Scanner/BarcodeScanner.cs).
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();

        public bool TryHarder { get; set; }
    }
}
