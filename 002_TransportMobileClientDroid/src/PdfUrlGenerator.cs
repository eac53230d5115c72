/*
 * Builds the URL that opens a named resource in the pdf.js viewer bundled in the app's assets,
 * URL-encoding the name as the file query parameter.
 */
using System.Net;
using TransportMobileClient.Droid;
using TransportMobileClient.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(PdfUrlGenerator))]
namespace TransportMobileClient.Droid
{
    public class PdfUrlGenerator : IPdfUrlGenerator
    {
        public string GetUrlFor(string resourceName)
        {
            return $"file:///android_asset/pdfjs/web/viewer.html?file={WebUtility.UrlEncode(resourceName)}";
        }
    }
}
