using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;

namespace TransportMobileClient.Tests
{
    /// <summary>
    /// The stand-in ticketing server (stubs/TransitServer) started in the test's process on a free loopback
    /// port.
    /// </summary>
    public sealed class StubServer : IAsyncDisposable
    {
        private readonly WebApplication _app;

        private StubServer(WebApplication app, Uri baseUrl)
        {
            _app = app;
            BaseUrl = baseUrl;
            Http = new HttpClient { BaseAddress = baseUrl };
        }

        public Uri BaseUrl { get; }

        /// <summary>For the /stub routes: the SMS code, bank and Telegram confirmations.</summary>
        public HttpClient Http { get; }

        public static async Task<StubServer> Start()
        {
            var app = TransitServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await app.StartAsync();
            return new StubServer(app, new Uri(app.Urls.First().TrimEnd('/') + "/"));
        }

        public async Task<string> SmsCode(string phone) =>
            await Http.GetStringAsync("stub/sms/" + Uri.EscapeDataString(phone));

        /// <summary>Posts to a /stub route, e.g. "stub/replenishments/5/pay", and fails on a refusal.</summary>
        public async Task Post(string path) =>
            (await Http.PostAsync(path, null)).EnsureSuccessStatusCode();

        public async ValueTask DisposeAsync()
        {
            Http.Dispose();
            await _app.DisposeAsync();
        }
    }
}
