/*
 * Shows or hides a notification icon.
 */
using Xamarin.Forms;

namespace TransportMobileClient.Utils
{
    public interface INotificationManager
    {
        void ShowIcon();
        void HideIcon();
    }
}
