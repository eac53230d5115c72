using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Server.Client;
using Server.Client.Models;
using IHttpClientFactory = Server.Client.IHttpClientFactory;
using Xunit;

namespace TransportMobileClient.Tests
{
    /// <summary>
    /// ServerClient as the app builds it, with its requests sent to a loopback listener of the test.
    /// </summary>
    public class ServerClientTests
    {
        private sealed class LoopbackFactory : IHttpClientFactory
        {
            private readonly Uri _target;
            public LoopbackFactory(Uri target) => _target = target;
            public HttpClient Create(bool withServerCertificateValidation) => new(new Redirect(_target));

            private sealed class Redirect : DelegatingHandler
            {
                private readonly Uri _target;
                public Redirect(Uri target) : base(new HttpClientHandler()) => _target = target;

                protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
                {
                    request.RequestUri = new Uri(_target, request.RequestUri!.PathAndQuery);
                    return base.SendAsync(request, token);
                }
            }
        }

        private sealed class Flags : ITestFlagStorage, ISignService
        {
            public Task<bool> IsTestMode() => Task.FromResult(false);
            public Task SetTestMode(bool value) => Task.CompletedTask;
            public Task<string> CalculateSignature(byte[] data) => Task.FromResult("sig");
        }

        private static async Task<(string Path, string Body, string Signature)> Answer(HttpListener listener, string reply)
        {
            var ctx = await listener.GetContextAsync();
            var body = await new StreamReader(ctx.Request.InputStream).ReadToEndAsync();
            var result = (ctx.Request.Url!.AbsolutePath, body, ctx.Request.Headers["X-Signature"]);
            var bytes = System.Text.Encoding.UTF8.GetBytes(reply);
            ctx.Response.ContentType = "application/json";
            await ctx.Response.OutputStream.WriteAsync(bytes);
            ctx.Response.Close();
            return result;
        }

        [Fact]
        public async Task PostsSignedJsonAndReadsAnswerAndErrorCode()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var flags = new Flags();
            var client = new ServerClient(new LoopbackFactory(new Uri($"http://127.0.0.1:{port}/")), flags, flags);

            var balanceTask = client.GetBalance(new GetBalanceRequest { PhoneNumber = "9001234567" }, CancellationToken.None);
            var seen = await Answer(listener, "{\"Balance\": 1500, \"IsLastReplenishmentAutomatic\": true}");
            var balance = await balanceTask;
            Assert.Equal("/api/v1/GetBalance", seen.Path);
            Assert.Contains("9001234567", seen.Body);
            Assert.Equal("sig", seen.Signature);
            Assert.Equal(1500, balance.Balance);
            Assert.True(balance.IsLastReplenishmentAutomatic);

            var loginTask = client.Login(new LoginRequest(), CancellationToken.None);
            await Answer(listener, "{\"ErrorCode\": 7, \"ErrorDescription\": \"Unknown device\"}");
            var error = await Assert.ThrowsAsync<ResponseErrorException>(() => loginTask);
            Assert.Equal(7, error.ErrorCode);
            Assert.Equal("Unknown device", error.ErrorDescription);
        }
    }
}
