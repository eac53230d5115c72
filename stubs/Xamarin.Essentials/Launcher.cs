// Stand-in for Xamarin.Essentials Launcher on this machine, written from the project's callers (MyLauncher): no
// other app is here to take a link, so what would be opened is printed on the console as "[launcher] URI".
// A malformed URI throws UriFormatException.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine("[launcher] " + uri.OriginalString);
            return Task.CompletedTask;
        }

        public static Task<bool> TryOpenAsync(string uri) => TryOpenAsync(new Uri(uri));

        public static async Task<bool> TryOpenAsync(Uri uri)
        {
            await OpenAsync(uri);
            return true;
        }
    }
}
