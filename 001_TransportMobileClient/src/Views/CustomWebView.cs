using Xamarin.Forms;

namespace TransportMobileClient.Views
{
    /// <summary>
    /// The licence page's web view; the Android head's web view renderer keeps file pages from
    /// reading other files.
    /// </summary>
    public class CustomWebView : WebView
    {
    }
}
