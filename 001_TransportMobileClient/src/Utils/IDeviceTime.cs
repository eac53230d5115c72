using System;

    namespace TransportMobileClient.Utils
    {
        /// <summary>
        /// * Времени на смартфонне без интернета. Если часы не подключать периодически через Хронтаймскрипт к Гугл серверу
        /// то время на смартфоне может собьется. DeviceTime.Now() можно не удовлетворять
        /// * Время сервера задается заранее, а если сервер настроить с Хронтаймскриптом то сам сервер с помощью гугл сервера
        /// может синхронизировать свое время самостоятельно. Лучше пользоваться DeviceTime.Now и получить максиум из этих двух значений,
        /// поэтому доверимся часам девайса
        /// </summary>
        public interface IDeviceTime
        {
            DateTimeOffset Now();
            /// <summary>
            /// Both read the same device clock: UtcNow has a zero offset, while Now carries the
            /// local one, such as +03:00.
            /// </summary>
            DateTimeOffset UtcNow();
        }
    }
