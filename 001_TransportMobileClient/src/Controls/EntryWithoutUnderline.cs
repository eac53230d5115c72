using Xamarin.Forms;

namespace TransportMobileClient.Controls
{
    /// <summary>
    /// An entry drawn without the platform's underline; the Android head's renderer for every Entry
    /// removes it.
    /// </summary>
    public class EntryWithoutUnderline : Entry
    {
    }
}
