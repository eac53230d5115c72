/*
 * Forwards the ILauncher calls to Xamarin.Essentials' Launcher, so callers open URIs through an
 * interface.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TransportMobileClient.Utils
{
    public class MyLauncher : ILauncher
    {
        public Task OpenAsync(string uri) => Launcher.OpenAsync(uri);

        public Task<bool> TryOpenAsync(string uri) => Launcher.TryOpenAsync(uri);
    }
}
