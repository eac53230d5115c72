using Xamarin.Forms;

namespace TransportMobileClient.Controls
{
    /// <summary>
    /// The entry of the registration pages; on Android the head's renderer for every Entry draws it
    /// without the underline.
    /// </summary>
    public class CustomEntry : Entry
    {
    }
}
