/*
 * Maps a resource name to a PDF URL string.
 */
namespace TransportMobileClient.Utils
{
    public interface IPdfUrlGenerator
    {
        string GetUrlFor(string resourceName);
    }
}
