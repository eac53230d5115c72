/*
 * Creates a new 2048-bit RSA key pair on a thread-pool thread. It returns the pair as XML strings:
 * the public key holds only public parameters, and the private key holds the private parameters
 * too.
 */
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace TransportMobileClient.Utils
{
    class RsaKeyGenerator : IRsaKeyGenerator
    {
        public Task<(string publicKey, string privateKey)> Generate()
        {
            return Task.Run(() =>
            {
                using var rsa = RSA.Create();
                rsa.KeySize = 2048;
                var publicKey = rsa.ToXmlString(false);
                var privateKey = rsa.ToXmlString(true);
                return (publicKey, privateKey);
            });
        }
    }
}
