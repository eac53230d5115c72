/*
 * Generates an RSA key pair asynchronously and returns it as a tuple of public and private key
 * strings.
 */
using System.Threading.Tasks;

namespace TransportMobileClient.Utils
{
    public interface IRsaKeyGenerator
    {
        Task<(string publicKey, string privateKey)> Generate();
    }
}
