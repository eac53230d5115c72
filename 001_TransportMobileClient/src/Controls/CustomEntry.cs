using Xamarin.Forms;

namespace TransportMobileClient.Controls
{
    /// <summary>
    /// The entry of the registration pages; the Android head's renderer gives it its looks.
    /// </summary>
    public class CustomEntry : Entry
    {
    }
}
