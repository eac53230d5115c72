// Stand-in for Xamarin.Essentials Launcher on this machine, written from the project's callers (MyLauncher): no
// other app is here to take a link, so what would be opened is printed on the console as "[launcher] URI".
// A malformed URI throws UriFormatException.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("[launcher] " + new Uri(uri).OriginalString);
            return Task.CompletedTask;
        }

        public static async Task<bool> TryOpenAsync(string uri)
        {
            await OpenAsync(uri);
            return true;
        }
    }
}
