using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost;
using Prism.Ioc;
using Server.Client;
using Server.Client.Models;
using TransportMobileClient.Events;
using TransportMobileClient.Services.DeviceMetrics;
using TransportMobileClient.Services.Workers;
using TransportMobileClient.Services.Workers.Tariffs;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;
using Xunit;

namespace TransportMobileClient.Tests
{
    /// <summary>
    /// The background workers (PLAN.md B1-B5) as the app builds them, started the way the host starts the app, against
    /// the stub server.
    /// </summary>
    [Collection(HostCollection.Name)]
    public class WorkersTests
    {
        private const string Phone = "+79001112233";

        private sealed class NoWait : ITasking
        {
            public Task Delay(TimeSpan delay, CancellationToken cancel) => Task.CompletedTask;
        }

        /// <summary>The app with a rider registered as PhoneVerificationVM registers one.</summary>
        private sealed class Rider : IAsyncDisposable
        {
            public StubServer Server { get; private set; } = null!;
            public HostApp Host { get; private set; } = null!;
            public T Resolve<T>() => Host.App.Container.Resolve<T>();
            public SqliteRepository Rep => Resolve<SqliteRepository>();

            public static async Task<Rider> Start()
            {
                var rider = new Rider { Server = await StubServer.Start() };
                rider.Host = HostApp.Start(HostCollection.NewDataDir(), rider.Server.BaseUrl.ToString());
                var (publicKey, privateKey) = await rider.Resolve<IRsaKeyGenerator>().Generate();
                var userData = rider.Resolve<IUserDataStorage>();
                var server = rider.Resolve<IServerClient>();
                await userData.SaveSignatureKey(privateKey);
                await server.RegisterNewDevice(new RegisterNewDeviceRequest { PhoneNumber = Phone, PublicKey = publicKey, DeviceTime = DateTimeOffset.Now });
                var result = await server.ConfirmRegistration(new ConfirmRegistrationRequest
                {
                    PhoneNumber = Phone, ConfirmationCode = await rider.Server.SmsCode(Phone), DeviceTime = DateTimeOffset.Now, TariffsFileVersion = -1
                });
                await userData.SaveVerifiedPhoneNumber(Phone, result.ServerId, "device", result.ReRegisterTimes);
                return rider;
            }

            public async Task TopUp(int kopeks)
            {
                var server = Resolve<IServerClient>();
                await server.StartReplenishment(new StartReplenishmentRequest { PhoneNumber = Phone, Amount = kopeks, Source = ReplenishmentSource.Card });
                var replenishments = (await server.GetReplenishments(new GetReplenishmentsRequest { PhoneNumber = Phone }, CancellationToken.None)).Replenishments;
                await Server.Post($"stub/replenishments/{replenishments[replenishments.Length - 1].Id}/pay");
            }

            /// <summary>A ride on route 101 of carrier 1 (35 ₽ in the stub server's tariffs), queued as MainPayInteractor queues it.</summary>
            public async Task<Ticket> Queue(int state, bool isDirectPayment = false, int? directPaymentId = null)
            {
                var ticket = new Ticket
                {
                    OrderNumber = 1, SerialNumber = "9001112233-00", DateStart = DateTimeOffset.Now, Price = 35, RouteName = "№12",
                    OrganizationName = "ООО Автоколонна 1", TransactionId = Guid.NewGuid(), WalletNumber = "w", RegionId = 46, CarrierId = 1,
                    RouteId = 101, PhoneNumber = Phone, VehicleId = "А123ВС46", State = state, IsDirectPayment = isDirectPayment,
                    DirectPaymentId = directPaymentId
                };
                await Rep.Tickets.AddNew(ticket);
                return ticket;
            }

            public async ValueTask DisposeAsync()
            {
                Host.Dispose();
                await Server.DisposeAsync();
            }
        }

        private static async Task Eventually(Func<Task<bool>> condition, string what)
        {
            for (var i = 0; i < 100; i++)
            {
                if (await condition()) return;
                await Task.Delay(200);
            }
            Assert.Fail("not seen in 20 s: " + what);
        }

        [Fact]
        public async Task WorkersStoreTariffsAndBalanceAndSendTicketsByTheirState()
        {
            await using var rider = await Rider.Start();
            await rider.TopUp(10000);
            var paid = await rider.Queue(TicketState.Unsent);
            var neverSent = await rider.Queue(TicketState.CancellationRequested);
            var direct = await rider.Queue(TicketState.Unsent, isDirectPayment: true);
            var workers = rider.Resolve<IBackgroundServerWorker>();
            workers.Start();
            try
            {
                // Wallet: an unsent ticket is paid; a cancellation requested before the server saw it cancels it.
                await Eventually(async () => (await rider.Rep.Tickets.ById(paid.Id)).State == TicketState.Confirmed, "wallet ticket confirmed");
                Assert.NotNull((await rider.Rep.Tickets.ById(paid.Id)).ServerId);
                await Eventually(async () => (await rider.Rep.Tickets.ById(neverSent.Id)).State == TicketState.Cancelled, "unsent cancellation");
                // SBP: the payment starts, stays unpaid until the bank pays, then the ticket is confirmed.
                await Eventually(async () => (await rider.Rep.Tickets.ById(direct.Id)).DirectPaymentId != null, "direct payment started");
                var started = await rider.Rep.Tickets.ById(direct.Id);
                Assert.Equal(TicketState.Unsent, started.State);
                await rider.Server.Post($"stub/direct-payments/{started.DirectPaymentId}/pay");
                await Eventually(async () => (await rider.Rep.Tickets.ById(direct.Id)).State == TicketState.Confirmed, "direct payment confirmed");
                // SBP: a cancellation the rider requested is sent to the server.
                var cancelled = await rider.Queue(TicketState.Unsent, isDirectPayment: true);
                await Eventually(async () => (await rider.Rep.Tickets.ById(cancelled.Id)).DirectPaymentId != null, "second direct payment started");
                Assert.True(await rider.Rep.Tickets.UpdateTicketAsCancellationRequested(cancelled.Id));
                await Eventually(async () => (await rider.Rep.Tickets.ById(cancelled.Id)).State == TicketState.Cancelled, "direct payment cancelled");

                await Eventually(async () => await rider.Rep.KeyValues.AreTariffsLoaded(), "tariffs stored");
                rider.Resolve<IEvents>().Publish<BalanceUpdateRequired>();
                await Eventually(async () => (await rider.Resolve<IUserDataStorage>().GetWalletServerBalance())?.Value == 100m - 35m, "balance read");
            }
            finally
            {
                await workers.Stop();
            }
        }

        [Fact]
        public async Task ServerErrorCodes100And1000LogTheRiderOut()
        {
            await using var rider = await Rider.Start();
            var events = rider.Resolve<IEvents>();
            var logouts = new List<string>();
            var cancellations = new List<TicketCancelledEvent>();
            Action<LogoutMandatedByServerEvent> onLogout = e => { lock (logouts) logouts.Add(e.Reason); };
            Action<TicketCancelledEvent> onCancelled = e => { lock (cancellations) cancellations.Add(e); };
            using var logoutSubscription = events.Subscribe(onLogout);
            using var cancelledSubscription = events.Subscribe(onCancelled);

            async Task BothWorkersLogOut(string reason)
            {
                logouts.Clear();
                cancellations.Clear();
                await rider.Queue(TicketState.Unsent);
                var workers = rider.Resolve<IBackgroundServerWorker>();
                workers.Start();
                await Eventually(() => Task.FromResult(logouts.Count > 0 && cancellations.Count > 0), "logout: " + reason);
                await workers.Stop();
                Assert.Contains(reason, logouts[0]);
                Assert.True(cancellations[0].ShouldLogout);
            }

            // 100: the operator blocked the account.
            await rider.Server.Post("stub/accounts/" + Uri.EscapeDataString(Phone) + "/block");
            await BothWorkersLogOut("заблокирован");

            // 1000: the phone was registered again on another device.
            using var other = RSA.Create(2048);
            var otherDevice = new ServerClient(rider.Server.HttpClientFactory, new Signer(other), new Signer(other));
            await otherDevice.RegisterNewDevice(new RegisterNewDeviceRequest { PhoneNumber = Phone, PublicKey = other.ToXmlString(false) });
            await otherDevice.ConfirmRegistration(new ConfirmRegistrationRequest { PhoneNumber = Phone, ConfirmationCode = await rider.Server.SmsCode(Phone) });
            await BothWorkersLogOut("перенесена");
            GC.KeepAlive(onLogout);
            GC.KeepAlive(onCancelled);
        }

        private sealed class Signer : Server.Client.ISignService, Server.Client.ITestFlagStorage
        {
            private readonly RSA _rsa;
            public Signer(RSA rsa) => _rsa = rsa;
            public Task<string> CalculateSignature(byte[] data) =>
                Task.FromResult(Convert.ToBase64String(_rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)));
            public Task<bool> IsTestMode() => Task.FromResult(false);
            public Task SetTestMode(bool value) => Task.CompletedTask;
        }

        [Fact]
        public async Task TariffsAreDownloadedOnlyWhenTheServerHasAnotherVersion()
        {
            await using var rider = await Rider.Start();
            var rep = rider.Rep;
            TariffsServerWorkerIteration NewIteration() => new(rider.Resolve<IServerClient>(), rider.Resolve<IUserDataStorage>(), rep,
                rider.Resolve<IDeviceMetricsProvider>(), new NoWait(), rider.Resolve<IEvents>());

            // Nothing stored: the server's file is downloaded under the server's version.
            await NewIteration().Execute(CancellationToken.None);
            var serverVersion = await rep.KeyValues.GetTariffsVersion();
            Assert.True(serverVersion > 0);
            Assert.True(await rep.Routes.Count() > 0);

            // The stored version is the server's: a new login downloads nothing.
            await rep.UpdateTariffs(new Tariffs(serverVersion, new Route[0], new Pass[0], new PassRouteLink[0]), CancellationToken.None);
            await NewIteration().Execute(CancellationToken.None);
            Assert.Equal(0, await rep.Routes.Count());
        }
    }
}
