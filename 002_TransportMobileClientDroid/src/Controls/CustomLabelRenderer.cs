/*
 * Registers this renderer for every Xamarin.Forms Label on Android. It keeps the base
 * LabelRenderer's behaviour and only passes the context on.
 */
using TransportMobileClient.Droid.Controls;
using Xamarin.Forms.Platform.Android;
using Android.Content;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Label), typeof(CustomLabelRenderer))]

namespace TransportMobileClient.Droid.Controls
{
    public class CustomLabelRenderer : LabelRenderer
    {
        public CustomLabelRenderer(Context context) : base(context)
        {
        }
    }
}
