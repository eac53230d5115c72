using Xamarin.Forms;

namespace TransportMobileClient.Utils
{
    /// <summary>
    /// Операционная система?
    /// </summary>
    class MyDevice : IDevice
    {
        /// <summary>
        /// Ios
        /// </summary>
        public bool IsIosPlatform => Device.RuntimePlatform == Device.iOS;

        /// <summary>
        /// Android?
        /// </summary>
        public bool IsAndroidPlatform => Device.RuntimePlatform == Device.Android;
    }
}
