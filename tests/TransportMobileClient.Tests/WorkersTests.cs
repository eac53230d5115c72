/*
 * Runs the app's background workers inside the host against the stub server, with a rider
 * registered directly through the server client. It then checks their effect on the local
 * repository and on published events. The Rider helper owns the stub server and the host, builds a
 * registered device with a stored signing key, and queues tickets as the app would, while
 * Eventually polls a condition until it holds. The tests cover a cancellation that was never sent,
 * the server's error 1000 leading to logout, and the tariffs worker downloading only on a version
 * change.
 */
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

        /// <summary>
        /// A tasking whose delays finish at once, so a tariffs iteration built with it runs without
        /// waiting.
        /// </summary>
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
                // The private key is stored before any request so the app signs with it, and the
                // public key is what the server registers for this phone.
                var (publicKey, privateKey) = await rider.Resolve<IRsaKeyGenerator>().Generate();
                var userData = rider.Resolve<IUserDataStorage>();
                var server = rider.Resolve<IServerClient>();
                await userData.SaveSignatureKey(privateKey);
                await server.RegisterNewDevice(new RegisterNewDeviceRequest { PhoneNumber = Phone, PublicKey = publicKey, DeviceTime = DateTimeOffset.Now });
                // The confirmation code is read from the stub server's record of the SMS it sent.
                var result = await server.ConfirmRegistration(new ConfirmRegistrationRequest
                {
                    PhoneNumber = Phone, ConfirmationCode = await rider.Server.SmsCode(Phone), DeviceTime = DateTimeOffset.Now, TariffsFileVersion = -1
                });
                // Saving the verified phone with the server's id completes the registration the
                // app keeps locally.
                await userData.SaveVerifiedPhoneNumber(Phone, result.ServerId, "device", result.ReRegisterTimes);
                return rider;
            }

            /// <summary>A ride on route 101 of carrier 1 (35 ₽ in the stub server's tariffs), queued as MainPayInteractor queues it.</summary>
            public async Task<Ticket> Queue(int state)
            {
                var ticket = new Ticket
                {
                    OrderNumber = 1, SerialNumber = "9001112233-00", DateStart = DateTimeOffset.Now, Price = 35, RouteName = "№12",
                    OrganizationName = "ООО Автоколонна 1", TransactionId = Guid.NewGuid(), WalletNumber = "w", RegionId = 46, CarrierId = 1,
                    RouteId = 101, PhoneNumber = Phone, VehicleId = "А123ВС46", State = state
                };
                // The ticket is returned after it is stored, so callers can read it back by its
                // Id.
                await Rep.Tickets.AddNew(ticket);
                return ticket;
            }

            public async ValueTask DisposeAsync()
            {
                // The host is disposed before the server it talks to.
                Host.Dispose();
                await Server.DisposeAsync();
            }
        }

        private static async Task Eventually(Func<Task<bool>> condition, string what)
        {
            // 100 tries 200 ms apart give about 20 s, plus the time each check takes.
            for (var i = 0; i < 100; i++)
            {
                if (await condition()) return;
                await Task.Delay(200);
            }
            Assert.Fail("not seen in 20 s: " + what);
        }

        [Fact]
        public async Task AWalletTicketCancelledBeforeTheServerKnewItIsCancelled()
        {
            await using var rider = await Rider.Start();
            // A ticket whose cancellation was requested before it ever reached the server must end
            // as Cancelled locally.
            var neverSent = await rider.Queue(TicketState.CancellationRequested);
            var workers = rider.Resolve<IBackgroundServerWorker>();
            workers.Start();
            try
            {
                await Eventually(async () => (await rider.Rep.Tickets.ById(neverSent.Id)).State == TicketState.Cancelled, "unsent cancellation");
            }
            finally
            {
                // Stopping in finally keeps the workers from running on after a failed wait while
                // the rider is disposed.
                await workers.Stop();
            }
        }

        [Fact]
        public async Task ServerErrorCode1000LogsTheRiderOut()
        {
            await using var rider = await Rider.Start();
            var events = rider.Resolve<IEvents>();
            var logouts = new List<string>();
            var cancellations = new List<TicketCancelledEvent>();
            Action<LogoutMandatedByServerEvent> onLogout = e => { lock (logouts) logouts.Add(e.Reason); };
            Action<TicketCancelledEvent> onCancelled = e => { lock (cancellations) cancellations.Add(e); };
            using var logoutSubscription = events.Subscribe(onLogout);
            using var cancelledSubscription = events.Subscribe(onCancelled);

            // 1000: the phone was registered again on another device.
            using var other = RSA.Create(2048);
            // A second client with its own key registers and confirms the same phone, so the
            // rider's key no longer belongs to the phone's device on the server.
            var otherDevice = new ServerClient(new ServerHttpClientFactory(rider.Server.BaseUrl), new Signer(other), new Signer(other));
            await otherDevice.RegisterNewDevice(new RegisterNewDeviceRequest { PhoneNumber = Phone, PublicKey = other.ToXmlString(false) });
            await otherDevice.ConfirmRegistration(new ConfirmRegistrationRequest { PhoneNumber = Phone, ConfirmationCode = await rider.Server.SmsCode(Phone) });
            // The unsent ticket gives the workers a request to make, which the server answers with
            // 1000. Both a logout event and a ticket cancellation asking for logout must follow.
            await rider.Queue(TicketState.Unsent);
            var workers = rider.Resolve<IBackgroundServerWorker>();
            workers.Start();
            await Eventually(() => Task.FromResult(logouts.Count > 0 && cancellations.Count > 0), "logout");
            await workers.Stop();
            Assert.Contains("перенесена", logouts[0]);
            Assert.True(cancellations[0].ShouldLogout);
            // The handlers are kept reachable until after the assertions, in case the
            // subscriptions hold them only weakly.
            GC.KeepAlive(onLogout);
            GC.KeepAlive(onCancelled);
        }

        /// <summary>
        /// Signs with SHA-256 and PKCS#1 v1.5 padding and reports test mode off; one instance
        /// serves as both the signer and the test-flag argument of the second client.
        /// </summary>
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
            // Each iteration is built fresh over the same repository, with NoWait so it does not
            // pause.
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
