// Stand-in for the Android head (002): the network as the phone gives it to the ServerClient. Every request the
// ServerClient makes goes to the stub server at TRANSIT_SERVER_URL instead of the hosts written in ServerClient.cs.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Server.Client;

namespace AndroidHost
{
    public sealed class ServerHttpClientFactory : IHttpClientFactory
    {
        private static int _requestsInFlight;
        private readonly Uri _serverUrl;

        public ServerHttpClientFactory(Uri serverUrl)
        {
            _serverUrl = serverUrl;
        }

        /// <summary>Requests sent and not yet answered, by all clients of all factories.</summary>
        public static int RequestsInFlight => Volatile.Read(ref _requestsInFlight);

        public HttpClient Create(bool withServerCertificateValidation)
        {
            var handler = new HttpClientHandler();
            if (!withServerCertificateValidation)
            {
                handler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => true;
            }
            return new HttpClient(new RedirectHandler(_serverUrl, handler));
        }

        private sealed class RedirectHandler : DelegatingHandler
        {
            private readonly Uri _serverUrl;

            public RedirectHandler(Uri serverUrl, HttpMessageHandler inner) : base(inner)
            {
                _serverUrl = serverUrl;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var original = request.RequestUri!;
                request.RequestUri = new UriBuilder(original)
                {
                    Scheme = _serverUrl.Scheme,
                    Host = _serverUrl.Host,
                    Port = _serverUrl.Port,
                    Path = _serverUrl.AbsolutePath.TrimEnd('/') + original.AbsolutePath,
                }.Uri;
                Interlocked.Increment(ref _requestsInFlight);
                try
                {
                    return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                }
                finally
                {
                    Interlocked.Decrement(ref _requestsInFlight);
                }
            }
        }
    }
}
