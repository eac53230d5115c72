using System;

namespace TransportMobileClient.Utils
{
    /// <summary>
    /// Возвращает время на устройстве клиента
    /// </summary>
    class DeviceTime : IDeviceTime
    {
        public DateTimeOffset Now()
        {
            // Local time with the device's offset; this is what is sent to the server as the
            // device time.
            return DateTimeOffset.Now;
        }

        public DateTimeOffset UtcNow()
        {
            return DateTimeOffset.UtcNow;
        }
    }
}
