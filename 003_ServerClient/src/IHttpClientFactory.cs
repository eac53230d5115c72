/*
 * Abstracts HttpClient creation with optional server certificate validation.
 */
using System.Net.Http;

namespace Server.Client
{
    public interface IHttpClientFactory
    {
        HttpClient Create(bool withServerCertificateValidation);
    }
}
