// Stand-in for Xamarin.Essentials AppInfo on this machine, written from the project's callers: the version name and
// code come from TRANSIT_APP_VERSION and TRANSIT_APP_BUILD when set, else from the entry assembly's version
// (1.2.3.4 gives "1.2.3" and "4"). App parses VersionString with Version.Parse.
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString =>
            Environment.GetEnvironmentVariable("TRANSIT_APP_VERSION") ?? EntryVersion.ToString(3);

        public static string BuildString =>
            Environment.GetEnvironmentVariable("TRANSIT_APP_BUILD") ?? Math.Max(EntryVersion.Revision, 0).ToString();

        private static Version EntryVersion
        {
            get
            {
                var version = (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version;
                return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
            }
        }
    }
}
