/*
 * Builds a DeviceData model from the server client for a given device id.
 */
using Server.Client.Models;

namespace TransportMobileClient.Services.DeviceMetrics
{
    public interface IDeviceMetricsProvider
    {
        DeviceData Get(string deviceId);
    }
}
