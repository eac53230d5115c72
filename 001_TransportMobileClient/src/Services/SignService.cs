/*
 * Signs data with RSA, SHA-256 and PKCS#1 v1.5 padding and returns the signature as Base64. The
 * key is fetched from the provider as an RSA XML string on every call.
 */
using System.Security.Cryptography;
using System.Threading.Tasks;
using Server.Client;
using Xamarin.Essentials;

namespace TransportMobileClient.Services
{
    public class SignService : ISignService
    {
        private readonly ISignatureKeyProvider _signatureKeyProvider;

        public SignService(ISignatureKeyProvider signatureKeyProvider)
        {
            _signatureKeyProvider = signatureKeyProvider;
        }

        public async Task<string> CalculateSignature(byte[] data)
        {
            using var rsa = RSA.Create();
            var key = await _signatureKeyProvider.GetSignatureKey();
            // The XML must carry the private key parameters, because SignData cannot sign with a
            // public key alone.
            rsa.FromXmlString(key);

            var signature = rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return System.Convert.ToBase64String(signature);
        }
    }
}
