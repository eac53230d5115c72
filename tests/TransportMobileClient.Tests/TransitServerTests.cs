using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Server.Client;
using Server.Client.Models;
using Server.Client.Models.Data;
using Server.Client.Models.DirectPayment;
using Server.Client.Utils;
using TransportMobileClient.Services;
using Xunit;

namespace TransportMobileClient.Tests
{
    /// <summary>
    /// The stand-in ticketing server through 003's ServerClient, as the app talks to it.
    /// </summary>
    public class TransitServerTests
    {
        private const string Phone = "+79001234567";
        private static readonly CancellationToken None = CancellationToken.None;

        /// <summary>A phone's key pair in XML as 001's RsaKeyGenerator makes it; 001's SignService signs with it.</summary>
        private sealed class Device : ISignatureKeyProvider, ITestFlagStorage
        {
            private readonly RSA _rsa = RSA.Create(2048);
            public string PublicKey => _rsa.ToXmlString(false);
            public Task<string> GetSignatureKey() => Task.FromResult(_rsa.ToXmlString(true));
            public Task<bool> IsTestMode() => Task.FromResult(false);
            public Task SetTestMode(bool value) => Task.CompletedTask;
            public ServerClient Client(StubServer server) => new(server.HttpClientFactory, new SignService(this), this);
        }

        private static async Task<ServerClient> Registered(StubServer server, string phone = Phone)
        {
            var device = new Device();
            var client = device.Client(server);
            await client.RegisterNewDevice(new RegisterNewDeviceRequest { PhoneNumber = phone, PublicKey = device.PublicKey });
            await client.ConfirmRegistration(new ConfirmRegistrationRequest { PhoneNumber = phone, ConfirmationCode = await server.SmsCode(phone) });
            return client;
        }

        private static async Task<int> Balance(ServerClient client) =>
            (await client.GetBalance(new GetBalanceRequest { PhoneNumber = Phone }, None)).Balance;

        private static Task<PaymentResponse> Pay(ServerClient client, Guid operation, int amount, int? passId = null) =>
            client.Payment(new PaymentRequest
            {
                PhoneNumber = Phone, ClientOperationId = operation, Amount = amount, FullPrice = amount,
                OrganizationId = 1, ItineraryId = 101, LongTicketId = passId
            }, None);

        private static async Task TopUp(StubServer server, ServerClient client, int amount)
        {
            await client.StartReplenishment(new StartReplenishmentRequest { PhoneNumber = Phone, Amount = amount, Source = ReplenishmentSource.Card });
            var started = await client.GetReplenishments(new GetReplenishmentsRequest { PhoneNumber = Phone }, None);
            var replenishment = started.Replenishments.Last();
            Assert.Equal(ReplenishmentStatusDTO.New, replenishment.Status);
            await server.Post($"stub/replenishments/{replenishment.Id}/pay");
        }

        [Fact]
        public async Task DeviceRegistersConfirmsLogsInDownloadsTariffsAndReadsBalance()
        {
            await using var server = await StubServer.Start();
            var device = new Device();
            var client = device.Client(server);

            await client.RegisterNewDevice(new RegisterNewDeviceRequest { PhoneNumber = Phone, PublicKey = device.PublicKey, DeviceTime = DateTimeOffset.Now });
            var code = await server.SmsCode(Phone);
            var wrong = await Assert.ThrowsAsync<ResponseErrorException>(() => client.ConfirmRegistration(
                new ConfirmRegistrationRequest { PhoneNumber = Phone, ConfirmationCode = code == "000000" ? "111111" : "000000" }));
            Assert.Equal(10, wrong.ErrorCode);
            var registered = await client.ConfirmRegistration(new ConfirmRegistrationRequest { PhoneNumber = Phone, ConfirmationCode = code });
            Assert.False(string.IsNullOrEmpty(registered.ServerId));

            var login = await client.Login(new LoginRequest { PhoneNumber = Phone, DeviceData = new DeviceData { DeviceId = "d1" } }, None);
            var files = await client.GetFiles(new GetFilesRequest { PhoneNumber = Phone }, None);
            Assert.Equal(login.ServerTariffsFileVersion, files.ServerTariffsFileVersion);
            var tariffs = files.TariffsFile.JsonDeserialize<TransportData>();
            var zone = Assert.Single(tariffs.Trips, x => x.Type == RouteTypes.Zone);
            Assert.All(zone.Zones.Stops, x => Assert.True(x.Number > 0 && !string.IsNullOrEmpty(x.Name)));
            Assert.NotEmpty(zone.Zones.TariffForward.Tariffs[0].RidePrices);
            Assert.Contains(tariffs.Trips, x => x.SubTrips.Count > 0);
            Assert.NotEmpty(tariffs.LongTicketTypes);
            var current = await client.GetFiles(new GetFilesRequest { PhoneNumber = Phone, CurrentVersion = files.ServerTariffsFileVersion }, None);
            Assert.Null(current.TariffsFile);

            Assert.Equal(0, await Balance(client));
        }

        [Fact]
        public async Task WalletPaysRidesAndPassesOnlyWithMoneyOnIt()
        {
            await using var server = await StubServer.Start();
            var client = await Registered(server);

            var shortBalance = await Assert.ThrowsAsync<ResponseErrorException>(() => Pay(client, Guid.NewGuid(), 3500));
            Assert.Equal(20, shortBalance.ErrorCode);
            await TopUp(server, client, 50000);
            Assert.Equal(50000, await Balance(client));
            var zoneTrip = new PaymentRequest
            {
                PhoneNumber = Phone, ClientOperationId = Guid.NewGuid(), Amount = 9000, OrganizationId = 2, ItineraryId = 104,
                ZoneEntranceStationNumber = 1, ZoneExitStationNumber = 3, ForwardDirection = true
            };
            await client.Payment(zoneTrip, None);

            var wrongPrice = await Assert.ThrowsAsync<ResponseErrorException>(() => Pay(client, Guid.NewGuid(), 100));
            Assert.Equal(22, wrongPrice.ErrorCode);
            var operation = Guid.NewGuid();
            var ticket = await Pay(client, operation, 3500);
            Assert.Equal(ticket.TicketId, (await Pay(client, operation, 3500)).TicketId);
            Assert.Equal(37500, await Balance(client));
            Assert.True((await client.CheckIfPaymentExists(new CheckIfPaymentExistsRequest { PhoneNumber = Phone, ClientOperationId = operation }, None)).PaymentExists);

            await client.SetAutoReplenishment(new SetAutoReplenishmentRequest { PhoneNumber = Phone, UseAutoReplenishment = true });
            var pass = await client.PurchaseLongTicket(new PurchaseLongTicketRequest
            {
                PhoneNumber = Phone, OperationId = Guid.NewGuid(), LongTicketTypeId = 203, Amount = 32000, Series = "9001234567-00", Number = 1
            }, None);
            Assert.Equal(5500, await Balance(client));
            var automatic = (await client.GetReplenishments(new GetReplenishmentsRequest { PhoneNumber = Phone }, None)).Replenishments.Last();
            Assert.Equal(ReplenishmentStatusDTO.AutoNew, automatic.Status);
            await server.Post($"stub/replenishments/{automatic.Id}/pay");
            Assert.True((await client.GetBalance(new GetBalanceRequest { PhoneNumber = Phone }, None)).IsLastReplenishmentAutomatic);

            var passId = int.Parse(pass.LongTicketId);
            for (var ride = 0; ride < 10; ride++)
                await Pay(client, Guid.NewGuid(), 3500, passId);
            Assert.Equal(5500 + automatic.Amount, await Balance(client));
            var usedUp = await Assert.ThrowsAsync<ResponseErrorException>(() => Pay(client, Guid.NewGuid(), 3500, passId));
            Assert.Equal(23, usedUp.ErrorCode);
            Assert.Empty((await client.GetLongTickets(new GetLongTicketsRequest { PhoneNumber = Phone }, None)).LongTickets);
        }

        [Fact]
        public async Task OnlyTheRegisteredKeyOfAPhoneIsServed()
        {
            await using var server = await StubServer.Start();
            var stranger = new Device().Client(server);
            Assert.Equal(3, (await Assert.ThrowsAsync<ResponseErrorException>(() => Balance(stranger))).ErrorCode);

            var first = await Registered(server);
            Assert.Equal(2, (await Assert.ThrowsAsync<ResponseErrorException>(() => Balance(stranger))).ErrorCode);

            var second = await Registered(server);
            Assert.Equal(1000, (await Assert.ThrowsAsync<ResponseErrorException>(() => Balance(first))).ErrorCode);
            await server.Post($"stub/accounts/{Uri.EscapeDataString(Phone)}/block");
            Assert.Equal(100, (await Assert.ThrowsAsync<ResponseErrorException>(() => Balance(second))).ErrorCode);
        }

        [Fact]
        public async Task TelegramLinkAndSbpPaymentWaitForTheirOwnStubCall()
        {
            await using var server = await StubServer.Start();
            var device = new Device();
            var client = device.Client(server);
            var link = (await client.RegisterTelegramNewDevice(new RegisterNewDeviceRequest { PhoneNumber = Phone, PublicKey = device.PublicKey })).TelegramRegisterLink;
            var status = new RegisterTelegramLinkStatusRequest { PhoneNumber = Phone, TelegramRegisterLink = link };
            Assert.Equal(TelegramRegistrationStatusEnm.New, (await client.RegisterTelegramLinkStatus(status)).LinkStatus);
            await server.Post($"stub/telegram/{Uri.EscapeDataString(Phone)}/confirm");
            var confirmed = await client.RegisterTelegramLinkStatus(status);
            Assert.Equal(TelegramRegistrationStatusEnm.Confirmed, confirmed.LinkStatus);
            Assert.False(string.IsNullOrEmpty(confirmed.ServerId));

            var started = await client.StartDirectPayment(new DirectPaymentStartRequest
            {
                PhoneNumber = Phone, OperationId = Guid.NewGuid(), Amount = 3500, FullPrice = 3500, OrganizationId = 1, ItineraryId = 101
            }, None);
            Assert.NotNull(started.GateUrl);
            var query = new DirectPaymentStatusRequest { PhoneNumber = Phone, DirectPaymentId = started.DirectPaymentId!.Value };
            Assert.Equal(DirectPaymentStatusEnum.WaitPayment, (await client.GetDirectPaymentStatus(query, None)).Status);
            await server.Post($"stub/direct-payments/{started.DirectPaymentId}/pay");
            var paid = await client.GetDirectPaymentStatus(query, None);
            Assert.Equal(DirectPaymentStatusEnum.ClientPaymentCompleted, paid.Status);
            Assert.NotNull(paid.PaymentId);
            var cancel = new DirectPaymentCancelRequest { PhoneNumber = Phone, DirectPaymentId = started.DirectPaymentId.Value };
            Assert.Equal(31, (await Assert.ThrowsAsync<ResponseErrorException>(() => client.CancelDirectPayment(cancel, None))).ErrorCode);
        }
    }
}
