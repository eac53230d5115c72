// Stand-in for the ticketing server: SBP direct payments and SBP subscriptions. Both stay pending until a
// stub call (StubRoutes) pays or confirms that one.
using Server.Client.Models;
using Server.Client.Models.DirectPayment;

namespace TransitServer;

public static partial class ApiRoutes
{
    private static void MapDirectPayments(WebApplication app, TransitState state)
    {
        var data = state.Data;

        Post<DirectPaymentStartRequest, DirectPaymentStartResponse>(app, state, "DirectPaymentStart", (request, call) =>
        {
            var account = call.Account(request);
            var payment = FindStarted(state, account, request.OperationId) ?? StartPayment(state, account, request, () =>
            {
                var (trip, subTrip) = FindRoute(data, request.OrganizationId, request.ItineraryId);
                TransitState.CheckAmount(request.Amount, TransitData.RidePrice(trip, subTrip, request.ZoneEntranceStationNumber, request.ZoneExitStationNumber, request.ForwardDirection));
                return trip.CarrierId;
            });
            return new DirectPaymentStartResponse
            {
                TaskCreateTime = payment.Created,
                IsSubscription = payment.IsSubscription,
                GateUrl = payment.GateUrl,
                DirectPaymentId = payment.Id,
                PaymentId = payment.Ticket?.Id,
                Status = payment.Status
            };
        });
        Post<DirectPaymentStartLongTicketRequest, DirectPaymentStartLongTicketResponse>(app, state, "DirectPaymentStartLongTicket", (request, call) =>
        {
            var account = call.Account(request);
            var payment = FindStarted(state, account, request.OperationId) ?? StartPayment(state, account, request, () =>
            {
                var type = state.PassType(request.LongTicketTypeId);
                TransitState.CheckAmount(request.Amount, type.Price);
                return type.OrganizationId;
            });
            payment.LongTicketTypeId = request.LongTicketTypeId;
            payment.Series = request.Series;
            payment.Number = request.Number;
            payment.StartTime = request.ClientStartOperationTime;
            return new DirectPaymentStartLongTicketResponse
            {
                TaskCreateTime = payment.Created,
                IsSubscription = payment.IsSubscription,
                GateUrl = payment.GateUrl,
                DirectPaymentId = payment.Id,
                LongTicketId = payment.Pass?.Id,
                Status = payment.Status
            };
        });
        Post<DirectPaymentStatusRequest, DirectPaymentStatusResponse>(app, state, "DirectPaymentStatus", (request, call) =>
        {
            var payment = FindPayment(state, call.Account(request), request.DirectPaymentId);
            return new DirectPaymentStatusResponse
            {
                TaskCreateTime = payment.Created,
                IsSubscribe = payment.IsSubscription,
                GateUrl = payment.GateUrl,
                DirectPaymentId = payment.Id,
                PaymentId = payment.Ticket?.Id,
                LongTicketId = payment.Pass?.Id,
                TicketInfo = payment.Ticket == null ? null : new DirectPaymentTicketInfo
                {
                    PictureId = payment.Ticket.Symbol,
                    PictureColorId = payment.Ticket.Color
                },
                CheckURL = payment.Pass?.CheckURL ?? (payment.Ticket == null ? null : state.CheckUrl(call.BaseUrl, "tickets", payment.Ticket.Id)),
                Status = payment.Status
            };
        });
        Post<DirectPaymentCancelRequest, DirectPaymentCancelResponse>(app, state, "DirectPaymentCancel", (request, call) =>
        {
            var payment = FindPayment(state, call.Account(request), request.DirectPaymentId);
            if (payment.Ticket != null || payment.Pass != null)
                throw new ApiError(ErrorCodes.DirectPaymentNotCancellable, "Оплата уже проведена, отменить нельзя");
            payment.Status = DirectPaymentStatusEnum.OperationCancelled;
            Console.WriteLine($"[stub] direct payment {payment.Id} cancelled by {payment.Phone}");
            return new DirectPaymentCancelResponse();
        });
        Post<DirectPaymentSubscribeOnCarrierRequest, DirectPaymentSubscribeOnCarrierResponse>(app, state, "DirectPaymentSubscribeOnCarrier", (request, call) =>
        {
            var account = call.Account(request);
            if (!request.Subscribe)
            {
                state.Subscriptions.RemoveAll(x => x.Phone == account.Phone && x.CarrierId == request.CarrierId);
                return new DirectPaymentSubscribeOnCarrierResponse();
            }
            if (data.Carriers.All(x => x.Id != request.CarrierId))
                throw new ApiError(ErrorCodes.UnknownCarrier, "Неизвестный перевозчик");
            var subscription = state.Subscriptions.FirstOrDefault(x => x.Phone == account.Phone && x.CarrierId == request.CarrierId);
            if (subscription == null)
            {
                subscription = new SubscriptionRecord { Id = state.NextId(), Phone = account.Phone, CarrierId = request.CarrierId };
                state.Subscriptions.Add(subscription);
            }
            if (subscription.Confirmed)
                return new DirectPaymentSubscribeOnCarrierResponse { HasActiveSubscription = true };
            var gateUrl = SbpLink("SB", subscription.Id, 0);
            Console.WriteLine($"[stub] SBP subscription {subscription.Id} of {account.Phone} on carrier {request.CarrierId} waits: {gateUrl} (confirm: POST /stub/subscriptions/{subscription.Id}/confirm)");
            return new DirectPaymentSubscribeOnCarrierResponse { GateUrl = gateUrl };
        });
        Post<StandartRequest, ServerResponse>(app, state, "DirectPaymentUnSubscribeFromAllCarriers", (request, call) =>
        {
            var account = call.Account(request);
            state.Subscriptions.RemoveAll(x => x.Phone == account.Phone);
            return new ServerResponse();
        });
        Post<StandartRequest, DirectPaymentActiveSubscribesResponse>(app, state, "DirectPaymentActiveSubscribes", (request, call) =>
        {
            var account = call.Account(request);
            return new DirectPaymentActiveSubscribesResponse
            {
                ActiveSubscriptionCarrierIds = state.Subscriptions
                    .Where(x => x.Phone == account.Phone && x.Confirmed).Select(x => x.CarrierId).ToList()
            };
        });
    }

    private static DirectPaymentRecord FindStarted(TransitState state, Account account, Guid operationId) =>
        state.DirectPayments.FirstOrDefault(x => x.Phone == account.Phone && x.OperationId == operationId);

    private static DirectPaymentRecord FindPayment(TransitState state, Account account, int id) =>
        state.DirectPayments.FirstOrDefault(x => x.Phone == account.Phone && x.Id == id)
        ?? throw new ApiError(ErrorCodes.UnknownDirectPayment, "Оплата не найдена");

    /// <summary>
    /// A new payment waiting for the bank; with a confirmed subscription on the carrier it needs no bank
    /// link, but it still waits for its stub call.
    /// </summary>
    private static DirectPaymentRecord StartPayment(TransitState state, Account account, DirectPaymentStartRequestBase request,
        Func<int> checkAndGetCarrierId)
    {
        if (state.CancelledOperations.Contains(request.OperationId))
            throw new ApiError(ErrorCodes.OperationCancelled, "Операция отменена");
        var carrierId = checkAndGetCarrierId();
        var payment = new DirectPaymentRecord
        {
            Id = state.NextId(),
            OperationId = request.OperationId,
            Phone = account.Phone,
            Amount = request.Amount,
            Created = DateTimeOffset.Now,
            Status = DirectPaymentStatusEnum.WaitPayment,
            IsSubscription = state.Subscriptions.Any(x => x.Phone == account.Phone && x.CarrierId == carrierId && x.Confirmed)
        };
        payment.GateUrl = payment.IsSubscription ? null : SbpLink("BD", payment.Id, request.Amount);
        state.DirectPayments.Add(payment);
        Console.WriteLine($"[stub] direct payment {payment.Id} of {request.Amount / 100m} ₽ for {account.Phone} waits: {payment.GateUrl ?? "by subscription"} (pay: POST /stub/direct-payments/{payment.Id}/pay)");
        return payment;
    }
}
