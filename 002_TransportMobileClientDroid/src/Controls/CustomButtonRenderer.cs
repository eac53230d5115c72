/*
 * Registers this renderer for every Xamarin.Forms Button on Android. It adds nothing to the base
 * ButtonRenderer and only passes the context on.
 */
using Android.Content;
using TransportMobileClient.Droid.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.Button), typeof(CustomButtonRenderer))]

namespace TransportMobileClient.Droid.Controls
{
    public class CustomButtonRenderer : ButtonRenderer
    {
        public CustomButtonRenderer(Context context) : base(context)
        {
        }
    }
}
