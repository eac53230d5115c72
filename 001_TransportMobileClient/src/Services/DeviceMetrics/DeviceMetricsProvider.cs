/*
 * Reads the static device details once, when the provider is constructed, and hands out a fresh
 * copy on each call with the caller's device id filled in.
 */
using Server.Client.Models;
using Xamarin.Essentials;

namespace TransportMobileClient.Services.DeviceMetrics
{
    public class DeviceMetricsProvider : IDeviceMetricsProvider
    {
        private readonly DeviceData _deviceData;

        public DeviceMetricsProvider()
        {
            _deviceData = new DeviceData()
            {
                OSVersion = $"{DeviceInfo.Platform} {DeviceInfo.VersionString}",
                ScreenResolution = $"{DeviceDisplay.MainDisplayInfo.Width}x{DeviceDisplay.MainDisplayInfo.Height}",
                SoftwareVersion = $"{AppInfo.VersionString}.{AppInfo.BuildString}",
                ModelName = $"{DeviceInfo.Manufacturer} {DeviceInfo.Model}"
            };
        }

        /// <summary>
        /// A new object is built each time, so a caller that sets fields on the result changes
        /// neither the cached values nor other callers' copies.
        /// </summary>
        public DeviceData Get(string deviceId)
        {
            return new DeviceData()
            {
                OSVersion = _deviceData.OSVersion,
                ScreenResolution = _deviceData.ScreenResolution,
                SoftwareVersion = _deviceData.SoftwareVersion,
                ModelName = _deviceData.ModelName,
                DeviceId = deviceId
            };
        }
    }
}
