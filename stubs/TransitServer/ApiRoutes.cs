// Stand-in for the ticketing server: the api/v1 routes that 003_ServerClient posts to.
using System.Text;
using Newtonsoft.Json;
using Server.Client.Models;
using Server.Client.Models.Data;
using Server.Client.Models.DirectPayment;
using Server.Client.Utils;

namespace TransitServer;

/// <summary>
/// Every call: the JSON body is read as 003's request model, its X-Signature checked against the key the
/// device registered (or, while registering, the key it sent), and the answer written as 003's response
/// model. A refusal is answered with ErrorCode and ErrorDescription, which ServerClient throws as
/// ResponseErrorException.
/// </summary>
public static partial class ApiRoutes
{
    private delegate TResponse Handler<in TRequest, out TResponse>(TRequest request, Call call);

    /// <summary>What a handler gets beside its request: the signed bytes, the signature and the server's address.</summary>
    public record Call(byte[] Body, string Signature, string BaseUrl, TransitState State)
    {
        public Account Account(BaseDeviceRequest request) => State.Authenticate(request.PhoneNumber, Body, Signature);
    }

    public static void Map(WebApplication app, TransitState state)
    {
        var data = state.Data;

        Post<RegisterNewDeviceRequest, ServerResponse>(app, state, "RegisterNewDevice", (request, call) =>
        {
            state.SendSms(state.StartRegistration(request, call.Body, call.Signature));
            return new ServerResponse();
        });
        Post<ConfirmRegistrationRequest, RegisterNewDeviceResponse>(app, state, "ConfirmRegistration",
            (request, call) => state.Confirm(request.PhoneNumber, request.ConfirmationCode, call.Body, call.Signature));
        Post<RegisterNewDeviceRequest, RegisterTelegramNewDeviceResponse>(app, state, "RegisterTelegramNewDevice", (request, call) =>
        {
            var token = Guid.NewGuid().ToString("N");
            var link = new TelegramLink
            {
                Token = token,
                Link = $"https://t.me/TransitExampleBot?start={token}",
                Phone = request.PhoneNumber,
                Registration = state.StartRegistration(request, call.Body, call.Signature)
            };
            state.TelegramLinks.Add(link);
            Console.WriteLine($"[stub] Telegram link for {link.Phone}: {link.Link} (confirm: POST /stub/telegram/{link.Phone}/confirm)");
            return new RegisterTelegramNewDeviceResponse { TelegramRegisterLink = link.Link };
        });
        Post<RegisterTelegramLinkStatusRequest, RegisterTelegramLinkStatusResponse>(app, state, "RegisterTelegramLinkStatus",
            (request, call) => TelegramLinkStatus(state, request, call));
        Post<LoginRequest, ServerResponse>(app, state, "Login", (request, call) =>
        {
            var account = call.Account(request);
            account.DeviceData = request.DeviceData ?? account.DeviceData;
            return new ServerResponse();
        });
        Post<GetFilesRequest, GetFilesResponse>(app, state, "GetFiles", (request, call) =>
        {
            call.Account(request);
            return new GetFilesResponse
            {
                TariffsFile = request.CurrentVersion == data.Version ? null : data.TariffsFile(),
                ServerTariffsFileVersion = data.Version
            };
        });
        Post<GetBalanceRequest, GetBalanceResponse>(app, state, "GetBalance", (request, call) =>
        {
            var account = call.Account(request);
            return new GetBalanceResponse
            {
                Balance = account.Balance,
                BalanceActualizationDateTime = account.BalanceTime,
                IsAutoReplenishmentEnabled = account.AutoReplenishment,
                IsLastReplenishmentAutomatic = account.LastReplenishmentAutomatic
            };
        });
        Post<PaymentRequest, PaymentResponse>(app, state, "Payment", (request, call) => Payment(state, request, call));
        Post<CheckIfPaymentExistsRequest, CheckIfPaymentExistsResponse>(app, state, "CheckIfPaymentExists", (request, call) =>
        {
            var account = call.Account(request);
            var ticket = state.Tickets.FirstOrDefault(x => x.Phone == account.Phone && x.OperationId == request.ClientOperationId);
            var pass = state.Passes.FirstOrDefault(x => x.Phone == account.Phone && x.OperationId == request.ClientOperationId).Pass;
            if (ticket == null && pass == null)
            {
                // The rider gave the operation up: a Payment that comes later for it is refused.
                state.CancelledOperations.Add(request.ClientOperationId);
                return new CheckIfPaymentExistsResponse { PaymentExists = false, ServerTariffsFileVersion = data.Version };
            }
            return new CheckIfPaymentExistsResponse
            {
                PaymentExists = true,
                TicketId = (ticket?.Id ?? pass.Id).ToString(),
                ServerTicketTime = ticket?.Time ?? pass.DateAdded,
                PictureId = ticket?.Symbol,
                PictureColorId = ticket?.Color,
                CheckURL = ticket != null ? state.CheckUrl(call.BaseUrl, "tickets", ticket.Id) : pass.CheckURL,
                ServerTariffsFileVersion = data.Version
            };
        });
        Post<PurchaseLongTicketRequest, PurchaseLongTicketResponse>(app, state, "PurchaseLongTicket", (request, call) =>
        {
            var account = call.Account(request);
            var pass = state.Passes.FirstOrDefault(x => x.Phone == account.Phone && x.OperationId == request.OperationId).Pass;
            if (pass == null)
            {
                if (state.CancelledOperations.Contains(request.OperationId))
                    throw new ApiError(ErrorCodes.OperationCancelled, "Операция отменена");
                var type = state.PassType(request.LongTicketTypeId);
                TransitState.CheckAmount(request.Amount, type.Price);
                state.ChangeBalance(account, -type.Price);
                pass = state.IssuePass(account, request.OperationId, type, request.Series, request.Number, request.ClientStartOperationTime);
                account.BalanceTime = TransitState.BalanceTimeAfter(pass.DateAdded);
                pass = WithCheck(state, call.BaseUrl, pass);
                Console.WriteLine($"[stub] {account.Phone} bought pass {pass.Id} '{type.Name}' for {type.Price / 100m} ₽");
            }
            return new PurchaseLongTicketResponse
            {
                LongTicketId = pass.Id.ToString(),
                ServerTicketTime = pass.DateAdded,
                CheckURL = pass.CheckURL
            };
        });
        Post<GetLongTicketsRequest, GetLongTicketsResponse>(app, state, "GetLongTickets", (request, call) =>
        {
            var account = call.Account(request);
            var now = DateTimeOffset.Now;
            var types = data.LongTicketTypes
                .Where(x => request.OrganizationId == 0 || x.OrganizationId == request.OrganizationId)
                .Where(x => request.RouteFileId == 0 || data.LongTicketBindings.Any(b => b.LongTicketTypeId == x.Id && b.RouteFileId == request.RouteFileId))
                .Select(x => x.Id).ToList();
            return new GetLongTicketsResponse
            {
                LongTickets = state.Passes
                    .Where(x => x.Phone == account.Phone && TransitState.IsInForce(x.Pass, now) && types.Contains(x.Pass.LongTicketTypeId))
                    .Select(x => x.Pass).ToArray()
            };
        });
        Post<StartReplenishmentRequest, StartReplenishmentResponse>(app, state, "StartReplenishment", (request, call) =>
        {
            var account = call.Account(request);
            if (request.Amount <= 0)
                throw new ApiError(ErrorCodes.WrongAmount, "Неверная сумма пополнения");
            var isSbp = request.Source == ReplenishmentSource.SBP;
            var replenishment = new ReplenishmentDTO
            {
                Id = state.NextId(),
                DateAdded = DateTimeOffset.Now,
                ClientDeviceId = account.Id,
                Amount = request.Amount,
                ClientId = account.ServerId,
                IdJoin = request.ClientTransactionId,
                BankOperationId = Guid.NewGuid().ToString("N"),
                Status = ReplenishmentStatusDTO.New,
                LastStatusDateTime = DateTimeOffset.Now,
                BankName = isSbp ? "СБП" : "Банковская карта"
            };
            state.Replenishments.Add((account.Phone, replenishment));
            var gateUrl = isSbp
                ? SbpLink("BR", replenishment.Id, request.Amount)
                : $"{call.BaseUrl}/stub/gate/replenishments/{replenishment.Id}";
            Console.WriteLine($"[stub] replenishment {replenishment.Id} of {request.Amount / 100m} ₽ for {account.Phone} waits: {gateUrl} (pay: POST /stub/replenishments/{replenishment.Id}/pay)");
            return new StartReplenishmentResponse { GateUrl = gateUrl, ServerTariffsFileVersion = data.Version };
        });
        Post<GetReplenishmentsRequest, GetReplenishmentsResponse>(app, state, "GetReplenishments", (request, call) =>
        {
            var account = call.Account(request);
            // From FromId on, that one included, so the newest row the app holds comes back with its status.
            return new GetReplenishmentsResponse
            {
                Replenishments = state.Replenishments
                    .Where(x => x.Phone == account.Phone && x.Replenishment.Id >= (request.FromId ?? 0))
                    .Select(x => x.Replenishment).ToArray()
            };
        });
        Post<SetAutoReplenishmentRequest, ServerResponse>(app, state, "SetAutoReplenishment", (request, call) =>
        {
            call.Account(request).AutoReplenishment = request.UseAutoReplenishment;
            return new ServerResponse();
        });
        Post<WithCarrierStandardRequest, GetVehicleNumbersResponse>(app, state, "GetVehicleNumbers", (request, call) =>
        {
            call.Account(request);
            var carrier = data.Carriers.FirstOrDefault(x => x.Id == request.CarrierId)
                          ?? throw new ApiError(ErrorCodes.UnknownCarrier, "Неизвестный перевозчик");
            return new GetVehicleNumbersResponse { VehicleNumbers = carrier.Vehicles.Select(x => x.Number).ToArray() };
        });
        Post<GetVehicleRouteRequest, GetVehicleRouteResponse>(app, state, "GetVehicleRoute", (request, call) =>
        {
            call.Account(request);
            var found = data.FindVehicle(x => x.Number == request.VehicleNumber);
            var subRouteId = found?.Carrier.Id == request.CarrierId ? found?.Vehicle.SubRouteId : null;
            return new GetVehicleRouteResponse { RouteDetermined = subRouteId.HasValue, RouteFileId = subRouteId ?? 0 };
        });
        Post<GetSbpLinkInfoRequest, GetSbpLinkInfoResponse>(app, state, "GetSbpLinkInfo", (request, call) =>
        {
            call.Account(request);
            var (carrier, vehicle) = data.FindVehicle(x => x.SbpLink != null && x.SbpLink == request.Link)
                                     ?? throw new ApiError(ErrorCodes.UnknownSbpLink, "Маршрут по ссылке СБП не найден");
            return new GetSbpLinkInfoResponse
            {
                LinkOrderNumber = carrier.Vehicles.IndexOf(vehicle) + 1,
                CarrierNeroId = carrier.Id,
                CarrierInn = carrier.Inn,
                RouteId = vehicle.RouteId,
                SubRouteId = vehicle.SubRouteId,
                VehicleNumber = vehicle.Number,
                RegionCode = data.FindRoute(carrier.Id, vehicle.RouteId)?.Trip.RegionId ?? 0
            };
        });
        Post<BaseDeviceRequest, GetRegionsListResponse>(app, state, "GetRegionsList", (request, call) =>
        {
            call.Account(request);
            return new GetRegionsListResponse { Regions = data.Regions };
        });
        Post<CloseAccountRequest, ServerResponse>(app, state, "CloseAccount", (request, call) =>
        {
            var account = call.Account(request);
            state.Accounts.Remove(account.Phone);
            Console.WriteLine($"[stub] account {account.Phone} closed, balance {account.Balance / 100m} ₽: {request.MessageFromUser}");
            return new ServerResponse();
        });
        app.MapPost("/api/v1/SendProblemAndLogInfo", async context =>
        {
            var form = await context.Request.ReadFormAsync();
            var body = Encoding.UTF8.GetBytes(form["json"].ToString());
            var logSize = (int)(form.Files["file"]?.Length ?? 0);
            await Answer(context, state, body, (SendProblemAndLogInfoRequest request, Call call) =>
            {
                var account = call.Account(request);
                if (request.LogFileSize != logSize)
                    throw new ApiError(ErrorCodes.LogSizeMismatch, "Файл логов получен не полностью");
                state.Problems.Add(new ProblemReport { Phone = account.Phone, Description = request.Description, LogSize = logSize, Time = DateTimeOffset.Now });
                Console.WriteLine($"[stub] problem report from {account.Phone} ({logSize} bytes of logs): {request.Description}");
                return new SendProblemAndLogInfoResponse();
            });
        });
        MapDirectPayments(app, state);
    }

    private static RegisterTelegramLinkStatusResponse TelegramLinkStatus(TransitState state, RegisterTelegramLinkStatusRequest request, Call call)
    {
        var link = state.TelegramLinks.FirstOrDefault(x => x.Link == request.TelegramRegisterLink);
        if (link == null || (link.Result == null && DateTimeOffset.Now - link.Registration.Created > TransitState.CodeLifetime))
            return new RegisterTelegramLinkStatusResponse
            {
                LinkStatus = TelegramRegistrationStatusEnm.Expired,
                LinkStatusDescription = "Ссылка устарела, запросите новую"
            };
        TransitState.CheckSignature(link.Registration.PublicKey, call.Body, call.Signature);
        if (request.PhoneNumber != link.Phone || (link.ConfirmedPhone != null && link.ConfirmedPhone != link.Phone))
            return new RegisterTelegramLinkStatusResponse
            {
                LinkStatus = TelegramRegistrationStatusEnm.DifferentPhone,
                LinkStatusDescription = "Номер в Telegram не совпадает с введенным"
            };
        if (link.ConfirmedPhone == null)
            return new RegisterTelegramLinkStatusResponse
            {
                LinkStatus = TelegramRegistrationStatusEnm.New,
                LinkStatusDescription = "Регистрация еще не подтверждена в Telegram"
            };
        link.Result ??= state.Register(link.Registration);
        return new RegisterTelegramLinkStatusResponse
        {
            LinkStatus = TelegramRegistrationStatusEnm.Confirmed,
            ServerId = link.Result.ServerId,
            AlreadyRegistered = link.Result.AlreadyRegistered,
            ReRegisterTimes = link.Result.ReRegisterTimes,
            ServerTariffsFileVersion = state.Data.Version
        };
    }

    /// <summary>
    /// A ride paid from the balance, or with a pass when LongTicketId is given; the same operation id
    /// answers the same ticket again without a second charge.
    /// </summary>
    private static PaymentResponse Payment(TransitState state, PaymentRequest request, Call call)
    {
        var account = call.Account(request);
        var ticket = state.Tickets.FirstOrDefault(x => x.Phone == account.Phone && x.OperationId == request.ClientOperationId);
        if (ticket == null)
        {
            if (state.CancelledOperations.Contains(request.ClientOperationId))
                throw new ApiError(ErrorCodes.OperationCancelled, "Операция отменена");
            var (trip, subTrip) = FindRoute(state.Data, request.OrganizationId, request.ItineraryId);
            if (request.LongTicketId.HasValue)
            {
                state.RideOnPass(account, request.LongTicketId.Value, trip);
                ticket = state.IssueTicket(account.Phone, request.ClientOperationId, 0, request.LongTicketId);
            }
            else
            {
                TransitState.CheckAmount(request.Amount, TransitData.RidePrice(trip, subTrip, request.ZoneEntranceStationNumber, request.ZoneExitStationNumber, request.ForwardDirection));
                state.ChangeBalance(account, -request.Amount);
                ticket = state.IssueTicket(account.Phone, request.ClientOperationId, request.Amount, null);
                account.BalanceTime = TransitState.BalanceTimeAfter(ticket.Time);
            }
            Console.WriteLine($"[stub] {account.Phone} paid ticket {ticket.Id} on '{subTrip?.Name ?? trip.Name}' {(request.LongTicketId.HasValue ? $"with pass {request.LongTicketId}" : $"for {request.Amount / 100m} ₽")}");
        }
        return new PaymentResponse
        {
            TicketId = ticket.Id.ToString(),
            PictureId = ticket.Symbol,
            PictureColorId = ticket.Color,
            ServerTicketTime = ticket.Time,
            CheckURL = ticket.LongTicketId.HasValue ? null : state.CheckUrl(call.BaseUrl, "tickets", ticket.Id),
            ServerTariffsFileVersion = state.Data.Version
        };
    }

    public static (Trip Trip, SubTrip SubTrip) FindRoute(TransitData data, int carrierId, int routeId) =>
        data.FindRoute(carrierId, routeId) ?? throw new ApiError(ErrorCodes.UnknownRoute, "Маршрут не найден, обновите тарифы");

    public static LongTicket WithCheck(TransitState state, string baseUrl, LongTicket pass)
    {
        var index = state.Passes.FindIndex(x => x.Pass.Id == pass.Id);
        pass = pass with { CheckURL = state.CheckUrl(baseUrl, "passes", pass.Id), CheckStatus = true };
        state.Passes[index] = (state.Passes[index].Phone, state.Passes[index].OperationId, pass);
        return pass;
    }

    public static string SbpLink(string kind, int id, int amount) =>
        $"https://qr.nspk.ru/{kind}{id:D30}?type=02&sum={amount}&cur=RUB";

    private static void Post<TRequest, TResponse>(WebApplication app, TransitState state, string name,
        Handler<TRequest, TResponse> handle) where TResponse : BaseResponse
    {
        app.MapPost("/api/v1/" + name, async context =>
        {
            using var buffer = new MemoryStream();
            await context.Request.Body.CopyToAsync(buffer);
            await Answer(context, state, buffer.ToArray(), handle);
        });
    }

    private static async Task Answer<TRequest, TResponse>(HttpContext context, TransitState state, byte[] body,
        Handler<TRequest, TResponse> handle) where TResponse : BaseResponse
    {
        var call = new Call(body, context.Request.Headers["X-Signature"].ToString(),
            $"{context.Request.Scheme}://{context.Request.Host}", state);
        BaseResponse response;
        try
        {
            var request = Encoding.UTF8.GetString(body).JsonDeserialize<TRequest>()
                          ?? throw new ApiError(ErrorCodes.BadRequest, "Пустой запрос");
            lock (state)
                response = handle(request, call);
            if (response is ServerResponse serverResponse)
                serverResponse.ServerTariffsFileVersion = state.Data.Version;
        }
        catch (ApiError e)
        {
            response = new ServerResponse { ErrorCode = e.Code, ErrorDescription = e.Message };
        }
        catch (JsonException e)
        {
            response = new ServerResponse { ErrorCode = ErrorCodes.BadRequest, ErrorDescription = "Неверный запрос: " + e.Message };
        }
        context.Response.ContentType = "application/json; charset=utf-8";
        await context.Response.WriteAsync(response.JsonSerialize());
    }
}
