/*
 * Starts the stub server and App through the host, then waits for the registration page. It then
 * sends the admin service three GET requests: store demo tickets for a phone, confirm order 7 as
 * S-7, and remove all tickets. Each request must answer OK, and its effect is then awaited by
 * polling the app's SQLite ticket store.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using AndroidHost;
using Prism.Ioc;
using TransportMobileClient.Features.Registration.TelegramPhoneVerification;
using TransportMobileClient.Storage;
using Xunit;

namespace TransportMobileClient.Tests
{
    /// <summary>
    /// Job 23: the debug admin HTTP service that App starts on localhost:1984 in DEBUG builds.
    /// </summary>
    [Collection(HostCollection.Name)]
    public class AdminServiceTests
    {
        /// <summary>
        /// Polls the condition every 100 ms. It returns false once more than 20 seconds have
        /// passed, which is checked only after a false answer, and an exception from the condition
        /// ends the wait.
        /// </summary>
        private static async Task<bool> Eventually(Func<Task<bool>> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!await condition())
            {
                if (stopwatch.Elapsed > TimeSpan.FromSeconds(20)) return false;
                await Task.Delay(100);
            }
            return true;
        }

        [Fact]
        public async Task DemoTicketsAreStoredConfirmedAndRemoved()
        {
            const string phone = "+79005554433";
            await using var server = await StubServer.Start();
            using var host = HostApp.Start(HostCollection.NewDataDir(), server.BaseUrl.ToString());
            Assert.True(host.WaitFor(() => host.CurrentPage is TelegramPhoneVerificationPage, TimeSpan.FromSeconds(20)), host.Show());
            var tickets = host.App.Container.Resolve<SqliteRepository>().Tickets;
            using var admin = new HttpClient { BaseAddress = new Uri("http://localhost:1984/") };

            // %2B encodes the phone's plus sign, which a query string would otherwise read as a
            // space.
            Assert.Equal("OK", await admin.GetStringAsync("demo-tickets?phone=%2B79005554433"));
            Assert.True(await Eventually(async () => (await tickets.GetTicketsByPhone(phone)).Count == 50));

            Assert.Equal("OK", await admin.GetStringAsync("confirm-ticket?order=7&serverId=S-7"));
            Assert.True(await Eventually(async () => (await tickets.ByOrderNumber(7)).ServerId == "S-7"));

            Assert.Equal("OK", await admin.GetStringAsync("remove-tickets"));
            Assert.True(await Eventually(async () => (await tickets.GetTicketsByPhone(phone)).Count == 0));
        }
    }
}
