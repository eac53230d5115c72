/*
 * Scans a QR code asynchronously and returns its content as a string.
 */
using System.Threading.Tasks;

namespace TransportMobileClient.Services.Scanner
{
    public interface IBarcodeScanner
    {
        Task<string> ScanQR();
    }
}
