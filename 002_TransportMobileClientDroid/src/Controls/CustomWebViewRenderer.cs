/*
 * Registers an Android renderer for every Xamarin.Forms WebView. After the base renderer has set
 * up the native view, each new element gets settings that stop scripts on pages loaded from file
 * URLs from reaching other file URLs or content from any other origin.
 */
using Android.Content;
using TransportMobileClient.Droid.Controls;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(CustomWebViewRenderer))]

namespace TransportMobileClient.Droid.Controls
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        public CustomWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                Control.Settings.AllowUniversalAccessFromFileURLs = false;
                Control.Settings.AllowFileAccessFromFileURLs = false;
            }
        }
    }
}
