using Xamarin.Forms;

namespace TransportMobileClient.Controls
{
    /// <summary>
    /// The area of a page with text input above the on-screen keyboard; its children overlap as in
    /// a one-cell grid, so a busy overlay can lie over the form. The window resizes for the
    /// keyboard (App.xaml: WindowSoftInputModeAdjust="Resize").
    /// </summary>
    public class KeyboardView : Grid
    {
    }
}
