/*
 * Reports whether the app runs on iOS or on Android.
 */
namespace TransportMobileClient.Utils
{
    public interface IDevice
    {
        bool IsIosPlatform { get; }
        bool IsAndroidPlatform { get; }
    }
}
