/*
 * Hides the on-screen keyboard; it is a single synchronous call.
 */
namespace TransportMobileClient.Services
{
    public interface IKeyboard
    {
        void HideKeyboard();
    }
}
