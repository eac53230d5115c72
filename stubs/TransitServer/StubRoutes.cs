// Stand-in for the ticketing server: the /stub routes through which a test or a tryer plays the parts of the
// SMS gateway, Telegram, the bank and the operator. Nothing is paid or confirmed unless one of these is called.
using Server.Client.Models;
using Server.Client.Models.DirectPayment;
using Server.Client.Utils;

namespace TransitServer;

public static class StubRoutes
{
    public static void Map(WebApplication app, TransitState state)
    {
        app.MapGet("/stub/sms/{phone}", (string phone) => Locked(state, () =>
            state.LastSmsCodes.TryGetValue(phone, out var code) ? Results.Text(code) : Results.NotFound("no SMS sent to " + phone)));

        app.MapPost("/stub/telegram/{phone}/confirm", (string phone, string? telegramPhone) => Locked(state, () =>
        {
            var link = state.TelegramLinks.LastOrDefault(x => x.Phone == phone && x.ConfirmedPhone == null);
            if (link == null)
                return Results.NotFound("no unconfirmed Telegram link for " + phone);
            link.ConfirmedPhone = telegramPhone ?? phone;
            Console.WriteLine($"[stub] Telegram link of {phone} confirmed by {link.ConfirmedPhone}");
            return Results.Text("confirmed");
        }));

        app.MapPost("/stub/replenishments/{id:int}/{outcome:regex(^(pay|reject)$)}", (int id, string outcome) => Locked(state, () =>
        {
            var (phone, replenishment) = state.Replenishments.FirstOrDefault(x => x.Replenishment.Id == id);
            if (replenishment == null || !state.Accounts.TryGetValue(phone, out var account))
                return Results.NotFound("no replenishment " + id);
            if (replenishment.Status is not (ReplenishmentStatusDTO.New or ReplenishmentStatusDTO.AutoNew))
                return Results.Conflict($"replenishment {id} is {replenishment.Status}");
            replenishment.LastStatusDateTime = DateTimeOffset.Now;
            replenishment.Status = outcome == "pay" ? ReplenishmentStatusDTO.ProcessedSuccess : ReplenishmentStatusDTO.BankError;
            if (outcome == "pay")
            {
                state.ChangeBalance(account, replenishment.Amount);
                account.LastReplenishmentAutomatic = replenishment.IsAutoReplenishment;
            }
            Console.WriteLine($"[stub] replenishment {id} of {phone}: {replenishment.Status}, balance {account.Balance / 100m} ₽");
            return Results.Text(replenishment.Status.ToString());
        }));

        app.MapPost("/stub/direct-payments/{id:int}/{outcome:regex(^(pay|reject)$)}", (HttpContext context, int id, string outcome) => Locked(state, () =>
        {
            var payment = state.DirectPayments.FirstOrDefault(x => x.Id == id);
            if (payment == null || !state.Accounts.TryGetValue(payment.Phone, out var account))
                return Results.NotFound("no direct payment " + id);
            if (payment.Status != DirectPaymentStatusEnum.WaitPayment)
                return Results.Conflict($"direct payment {id} is {payment.Status}");
            if (outcome == "reject")
                payment.Status = DirectPaymentStatusEnum.MoneyTransferError;
            else if (payment.LongTicketTypeId is { } typeId)
            {
                var pass = state.IssuePass(account, payment.OperationId, state.PassType(typeId), payment.Series, payment.Number, payment.StartTime);
                payment.Pass = ApiRoutes.WithCheck(state, $"{context.Request.Scheme}://{context.Request.Host}", pass);
                payment.Status = DirectPaymentStatusEnum.ClientPaymentCompleted;
            }
            else
            {
                payment.Ticket = state.IssueTicket(account.Phone, payment.OperationId, payment.Amount, null);
                payment.Status = DirectPaymentStatusEnum.ClientPaymentCompleted;
            }
            Console.WriteLine($"[stub] direct payment {id} of {payment.Phone}: {payment.Status}");
            return Results.Text(payment.Status.ToString());
        }));

        app.MapPost("/stub/subscriptions/{id:int}/confirm", (int id) => Locked(state, () =>
        {
            var subscription = state.Subscriptions.FirstOrDefault(x => x.Id == id);
            if (subscription == null)
                return Results.NotFound("no SBP subscription " + id);
            subscription.Confirmed = true;
            Console.WriteLine($"[stub] SBP subscription {id} of {subscription.Phone} on carrier {subscription.CarrierId} confirmed");
            return Results.Text("confirmed");
        }));

        app.MapPost("/stub/accounts/{phone}/block", (string phone) => Locked(state, () =>
        {
            if (!state.Accounts.TryGetValue(phone, out var account))
                return Results.NotFound("no account " + phone);
            account.Blocked = true;
            Console.WriteLine($"[stub] account {phone} blocked");
            return Results.Text("blocked");
        }));

        app.MapGet("/stub/accounts/{phone}", (string phone) => Locked(state, () =>
        {
            if (!state.Accounts.TryGetValue(phone, out var account))
                return Results.NotFound("no account " + phone);
            return Results.Text(new
            {
                account.Phone, account.ServerId, account.ReRegisterTimes, Balance = account.Balance / 100m, account.Blocked,
                account.AutoReplenishment, account.DeviceData?.DeviceId,
                Tickets = state.Tickets.Where(x => x.Phone == phone),
                Passes = state.Passes.Where(x => x.Phone == phone).Select(x => x.Pass),
                Replenishments = state.Replenishments.Where(x => x.Phone == phone).Select(x => x.Replenishment),
                DirectPayments = state.DirectPayments.Where(x => x.Phone == phone)
                    .Select(x => new { x.Id, x.Amount, x.LongTicketTypeId, Status = x.Status.ToString(), x.GateUrl }),
                Subscriptions = state.Subscriptions.Where(x => x.Phone == phone)
            }.JsonSerialize(), "application/json");
        }));

        app.MapGet("/stub/problems", () => Locked(state, () => Results.Text(state.Problems.JsonSerialize(), "application/json")));

        app.MapGet("/stub/gate/replenishments/{id:int}", (int id) => Locked(state, () =>
        {
            var replenishment = state.Replenishments.FirstOrDefault(x => x.Replenishment.Id == id).Replenishment;
            return replenishment == null
                ? Results.NotFound("no replenishment " + id)
                : Results.Text($"<html><body><h1>Пополнение {id}</h1><p>{replenishment.Amount / 100m} ₽, {replenishment.Status}</p>"
                               + $"<p>Оплата: POST /stub/replenishments/{id}/pay</p></body></html>", "text/html");
        }));

        app.MapGet("/stub/checks/{kind:regex(^(tickets|passes)$)}/{id:int}", (string kind, int id) => Locked(state, () =>
        {
            var ticket = kind == "tickets" ? state.Tickets.FirstOrDefault(x => x.Id == id) : null;
            var pass = kind == "passes" ? state.Passes.FirstOrDefault(x => x.Pass.Id == id).Pass : null;
            if (ticket == null && pass == null)
                return Results.NotFound("no check " + id);
            var line = ticket != null
                ? $"Билет {ticket.Id}, {ticket.Time:dd.MM.yyyy HH:mm}, {ticket.Amount / 100m} ₽"
                : $"Проездной {pass.Id} «{pass.LongTicketTypeName}», {pass.DateAdded:dd.MM.yyyy HH:mm}, {pass.PurchasePrice} ₽";
            return Results.Text($"<html><body><h1>Кассовый чек</h1><p>{line}</p></body></html>", "text/html");
        }));
    }

    private static IResult Locked(TransitState state, Func<IResult> action)
    {
        lock (state)
            return action();
    }
}
