/*
 * Registers Android renderers that remove the native field's underline. An Entry gets a
 * transparent-tinted copy of its background, while an Editor loses its background altogether.
 */
using Android.Content;
using Android.Graphics.Drawables;
using TransportMobileClient.Droid.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.Entry), typeof(EntryWithoutUnderlineRenderer))]
[assembly: ExportRenderer(typeof(Xamarin.Forms.Editor), typeof(CustomEntryRenderer))]

namespace TransportMobileClient.Droid.Controls
{
    public class EntryWithoutUnderlineRenderer : EntryRenderer
    {
        public EntryWithoutUnderlineRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // Copies the drawable through its constant state and mutates the copy, so the tint
                // does not spread to other views that share that state. If any step gives null,
                // the background becomes null.
                Drawable? background = Control.Background?.GetConstantState()?.NewDrawable();
                background?.Mutate();
                background?.SetTint(Color.Transparent.ToAndroid());
                Control.SetBackground(background);
            }
        }
    }

    public class CustomEntryRenderer : EditorRenderer
    {
        public CustomEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Editor> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                Control.Background = null;
            }
        }
    }
}
