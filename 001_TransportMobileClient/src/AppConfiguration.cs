/*
 * Holds app-wide settings: a redirect address and a debug switch.
 */
namespace TransportMobileClient
{
    internal static class AppConfiguration
    {
        public const string RedirectUrl = "https://transit-tickets.example/app"; 
        public static readonly bool Debug = false;
    }
}
