/*
 * Creates each HttpClient on a new handler; when validation is not requested, the handler's
 * certificate callback returns true for every server certificate.
 */
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace Server.Client
{
    public class DefaultHttpClientFactory : IHttpClientFactory
    {
        public HttpClient Create(bool withServerCertificateValidation)
        {
            var handler = new HttpClientHandler();
            if (!withServerCertificateValidation)
            {
                handler.ServerCertificateCustomValidationCallback = (o, cert, chain, err) => true;
            }
            return new HttpClient(handler);
        }
    }
}
