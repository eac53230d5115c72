/*
 * Gets NLog loggers by name. The generic and Type overloads both end in the string overload, using
 * the type's full name.
 */
using System;
using NLog;

namespace TransportMobileClient.Utils
{
    public static class Logs
    {
        public static ILogger Get<T>()
        {
            return Get(typeof(T));
        }

        public static ILogger Get(Type loggingType)
        {
            return Get(loggingType.FullName);
        }

        public static ILogger Get(string name)
        {
            return LogManager.GetLogger(name);
        }
    }
}
