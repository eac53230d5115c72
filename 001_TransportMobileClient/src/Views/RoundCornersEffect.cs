using Xamarin.Forms;

namespace TransportMobileClient.Views
{
    /// <summary>
    /// The corner radius a view is meant to be drawn with (v:RoundCornersEffect.CornerRadius="5").
    /// The shared code only keeps the value; no renderer of the Android head reads it.
    /// </summary>
    public static class RoundCornersEffect
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.CreateAttached("CornerRadius", typeof(int), typeof(RoundCornersEffect), 0);

        public static int GetCornerRadius(BindableObject view) => (int)view.GetValue(CornerRadiusProperty);

        public static void SetCornerRadius(BindableObject view, int value) => view.SetValue(CornerRadiusProperty, value);
    }
}
