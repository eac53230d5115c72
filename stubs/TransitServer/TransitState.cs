// Stand-in for the ticketing server: accounts, codes, tickets, passes and payments, kept in memory.
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Server.Client.Models;
using Server.Client.Models.Data;
using Server.Client.Models.DirectPayment;

namespace TransitServer;

public class Account
{
    public int Id { get; set; }
    public string Phone { get; set; }
    public string PublicKey { get; set; }
    public List<string> FormerKeys { get; } = new();
    public int ReRegisterTimes { get; set; }
    public DeviceData DeviceData { get; set; }
    public int Balance { get; set; }
    public DateTimeOffset BalanceTime { get; set; }
    public bool AutoReplenishment { get; set; }
    public bool LastReplenishmentAutomatic { get; set; }
    public bool Blocked { get; set; }
    public string ServerId => (100000 + Id).ToString();
}

public class PendingRegistration
{
    public string Phone { get; set; }
    public string PublicKey { get; set; }
    public DeviceData DeviceData { get; set; }
    public string Code { get; set; }
    public DateTimeOffset Created { get; set; }
    public int WrongAttempts { get; set; }
}

public class TelegramLink
{
    public string Token { get; set; }
    public string Link { get; set; }
    public string Phone { get; set; }
    public string ConfirmedPhone { get; set; }
    public PendingRegistration Registration { get; set; }
    public RegisterNewDeviceResponse Result { get; set; }
}

public class TicketRecord
{
    public int Id { get; set; }
    public Guid OperationId { get; set; }
    public string Phone { get; set; }
    public int Amount { get; set; }
    public DateTimeOffset Time { get; set; }
    public string Symbol { get; set; }
    public string Color { get; set; }
    public int? LongTicketId { get; set; }
}

public class DirectPaymentRecord
{
    public int Id { get; set; }
    public Guid OperationId { get; set; }
    public string Phone { get; set; }
    public int Amount { get; set; }
    public int? LongTicketTypeId { get; set; }
    public string Series { get; set; }
    public int Number { get; set; }
    public DateTimeOffset? StartTime { get; set; }
    public bool IsSubscription { get; set; }
    public string GateUrl { get; set; }
    public DateTimeOffset Created { get; set; }
    public DirectPaymentStatusEnum Status { get; set; }
    public TicketRecord Ticket { get; set; }
    public LongTicket Pass { get; set; }
}

public class SubscriptionRecord
{
    public int Id { get; set; }
    public string Phone { get; set; }
    public int CarrierId { get; set; }
    public bool Confirmed { get; set; }
}

public class ProblemReport
{
    public string Phone { get; set; }
    public string Description { get; set; }
    public int LogSize { get; set; }
    public DateTimeOffset Time { get; set; }
}

/// <summary>
/// The server's memory. Every call runs under a lock on this object (see ApiRoutes), so nothing here locks.
/// </summary>
public class TransitState
{
    public static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(15);
    public const int MaxWrongCodes = 5;

    public TransitState(TransitData data) => Data = data;

    public TransitData Data { get; }
    public Dictionary<string, Account> Accounts { get; } = new();
    public Dictionary<string, PendingRegistration> PendingRegistrations { get; } = new();
    public Dictionary<string, string> LastSmsCodes { get; } = new();
    public List<TelegramLink> TelegramLinks { get; } = new();
    public List<TicketRecord> Tickets { get; } = new();
    public HashSet<Guid> CancelledOperations { get; } = new();
    public List<(string Phone, Guid OperationId, LongTicket Pass)> Passes { get; } = new();
    public List<(string Phone, ReplenishmentDTO Replenishment)> Replenishments { get; } = new();
    public List<DirectPaymentRecord> DirectPayments { get; } = new();
    public List<SubscriptionRecord> Subscriptions { get; } = new();
    public List<ProblemReport> Problems { get; } = new();
    private int _nextId = 1;

    public int NextId() => _nextId++;

    public static string CheckPhone(string phone) =>
        phone != null && Regex.IsMatch(phone, @"^\+7\d{10}$")
            ? phone
            : throw new ApiError(ErrorCodes.BadRequest, "Неверный номер телефона");

    public static bool Verify(string publicKey, byte[] body, string signature)
    {
        try
        {
            using var rsa = RSA.Create();
            rsa.FromXmlString(publicKey);
            return rsa.VerifyData(body, Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        catch (Exception e) when (e is CryptographicException or FormatException or ArgumentNullException)
        {
            return false;
        }
    }

    public static void CheckSignature(string publicKey, byte[] body, string signature)
    {
        if (!Verify(publicKey, body, signature))
            throw new ApiError(ErrorCodes.BadSignature, "Неверная подпись запроса");
    }

    /// <summary>The registered device of the phone, whose key signed this request.</summary>
    public Account Authenticate(string phone, byte[] body, string signature)
    {
        if (phone == null || !Accounts.TryGetValue(phone, out var account))
            throw new ApiError(ErrorCodes.DeviceNotRegistered, "Устройство не зарегистрировано");
        if (!Verify(account.PublicKey, body, signature))
        {
            if (account.FormerKeys.Any(x => Verify(x, body, signature)))
                throw new ApiError(ErrorCodes.MovedToAnotherDevice, "Учетная запись перенесена на другое устройство");
            throw new ApiError(ErrorCodes.BadSignature, "Неверная подпись запроса");
        }
        if (account.Blocked)
            throw new ApiError(ErrorCodes.AccountBlocked, "Счет заблокирован Оператором системы");
        return account;
    }

    public PendingRegistration StartRegistration(RegisterNewDeviceRequest request, byte[] body, string signature)
    {
        var phone = CheckPhone(request.PhoneNumber);
        if (string.IsNullOrEmpty(request.PublicKey))
            throw new ApiError(ErrorCodes.BadRequest, "Нет открытого ключа устройства");
        CheckSignature(request.PublicKey, body, signature);
        return new PendingRegistration
        {
            Phone = phone,
            PublicKey = request.PublicKey,
            DeviceData = request.DeviceData,
            Created = DateTimeOffset.Now
        };
    }

    public void SendSms(PendingRegistration registration)
    {
        registration.Code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
        registration.Created = DateTimeOffset.Now;
        registration.WrongAttempts = 0;
        PendingRegistrations[registration.Phone] = registration;
        LastSmsCodes[registration.Phone] = registration.Code;
        Console.WriteLine($"[stub] SMS to {registration.Phone}: код подтверждения {registration.Code}");
    }

    public PendingRegistration PendingFor(string phone, byte[] body, string signature)
    {
        if (phone == null || !PendingRegistrations.TryGetValue(phone, out var pending)
            || DateTimeOffset.Now - pending.Created > CodeLifetime)
            throw new ApiError(ErrorCodes.NoCodeRequested, "Код не запрашивался или устарел, запросите новый");
        CheckSignature(pending.PublicKey, body, signature);
        return pending;
    }

    public RegisterNewDeviceResponse Confirm(string phone, string code, byte[] body, string signature)
    {
        var pending = PendingFor(phone, body, signature);
        if (pending.Code != code)
        {
            if (++pending.WrongAttempts >= MaxWrongCodes)
            {
                PendingRegistrations.Remove(phone);
                throw new ApiError(ErrorCodes.TooManyWrongCodes, "Превышено число попыток ввода кода, запросите новый");
            }
            throw new ApiError(ErrorCodes.WrongCode, "Неверный код подтверждения");
        }
        PendingRegistrations.Remove(phone);
        return Register(pending);
    }

    /// <summary>
    /// Binds the phone's account to the new device key; an account already there keeps its money and
    /// counts one more registration, and its former key is answered with the moved-to-another-device code.
    /// </summary>
    public RegisterNewDeviceResponse Register(PendingRegistration pending)
    {
        var alreadyRegistered = Accounts.TryGetValue(pending.Phone, out var account);
        if (alreadyRegistered)
        {
            if (account.PublicKey != pending.PublicKey)
                account.FormerKeys.Add(account.PublicKey);
            account.ReRegisterTimes++;
        }
        else
        {
            account = new Account { Id = NextId(), Phone = pending.Phone, BalanceTime = DateTimeOffset.FromUnixTimeSeconds(DateTimeOffset.Now.ToUnixTimeSeconds()) };
            Accounts[pending.Phone] = account;
        }
        account.PublicKey = pending.PublicKey;
        account.DeviceData = pending.DeviceData;
        Console.WriteLine($"[stub] registered {account.Phone}: wallet {account.ServerId}, registration {account.ReRegisterTimes}");
        return new RegisterNewDeviceResponse
        {
            ServerId = account.ServerId,
            AlreadyRegistered = alreadyRegistered,
            ReRegisterTimes = account.ReRegisterTimes,
            ServerTariffsFileVersion = Data.Version
        };
    }

    /// <summary>
    /// The balance's time: the app keeps it in whole seconds and subtracts from the balance the sales it holds
    /// confirmed after it, so it is the whole second after the last change or sale.
    /// </summary>
    public static DateTimeOffset BalanceTimeAfter(DateTimeOffset time) => DateTimeOffset.FromUnixTimeSeconds(time.ToUnixTimeSeconds() + 1);

    public void ChangeBalance(Account account, int amount)
    {
        if (account.Balance + amount < 0)
            throw new ApiError(ErrorCodes.InsufficientFunds, "Недостаточно средств на счете");
        account.Balance += amount;
        account.BalanceTime = BalanceTimeAfter(DateTimeOffset.Now);
        if (amount < 0)
            StartAutoReplenishmentIfLow(account);
    }

    /// <summary>
    /// With auto-replenishment on, a charge that leaves the balance below the data file's threshold starts a
    /// top-up from the rider's card, which waits for the bank's stub call like any other.
    /// </summary>
    private void StartAutoReplenishmentIfLow(Account account)
    {
        if (!account.AutoReplenishment || account.Balance >= Data.AutoReplenishment.Below
            || Replenishments.Any(x => x.Phone == account.Phone && x.Replenishment.Status == ReplenishmentStatusDTO.AutoNew))
            return;
        var replenishment = new ReplenishmentDTO
        {
            Id = NextId(),
            DateAdded = DateTimeOffset.Now,
            ClientDeviceId = account.Id,
            Amount = Data.AutoReplenishment.Amount,
            ClientId = account.ServerId,
            IsAutoReplenishment = true,
            BankOperationId = Guid.NewGuid().ToString("N"),
            Status = ReplenishmentStatusDTO.AutoNew,
            LastStatusDateTime = DateTimeOffset.Now,
            BankName = "Банковская карта"
        };
        Replenishments.Add((account.Phone, replenishment));
        Console.WriteLine($"[stub] auto-replenishment {replenishment.Id} of {replenishment.Amount / 100m} ₽ for {account.Phone} waits (pay: POST /stub/replenishments/{replenishment.Id}/pay)");
    }

    public TicketRecord IssueTicket(string phone, Guid operationId, int amount, int? longTicketId)
    {
        var now = DateTimeOffset.Now;
        var (symbol, color) = Data.SymbolOfDay(now);
        var ticket = new TicketRecord
        {
            Id = NextId(), OperationId = operationId, Phone = phone, Amount = amount, Time = now,
            Symbol = symbol, Color = color, LongTicketId = longTicketId
        };
        Tickets.Add(ticket);
        return ticket;
    }

    /// <summary>A pass of the type, counted from the purchase or, with delayed activation, from its first ride.</summary>
    public LongTicket IssuePass(Account account, Guid operationId, LongTicketType type, string series, int number,
        DateTimeOffset? startTime)
    {
        var now = DateTimeOffset.Now;
        var pass = new LongTicket
        {
            Id = NextId(),
            DateAdded = now,
            LongTicketTypeId = type.Id,
            LongTicketTypeName = type.Name,
            ClientDeviceId = account.Id,
            Serial = series,
            Number = number,
            PurchasePrice = type.Price / 100m,
            RemainingTravelCount = type.IsByCount ? type.TravelCount : null,
            MaxTravelCount = type.IsByCount ? type.TravelCount : null,
            EndDateTime = type.IsDelayedActivation ? null : EndOfTerm(type, startTime ?? now),
            IsActive = true,
            Status = LongTicketPaymentStatus.Confirmed,
            LastStatusDateTime = now
        };
        Passes.Add((account.Phone, operationId, pass));
        return pass;
    }

    /// <summary>A by-date pass's end counted from start as PropertiesAlgorithm 1 counts it (the data's by-date
    /// passes have it): DayCount days, the start day the first, to 23:59:59.</summary>
    private static DateTimeOffset? EndOfTerm(LongTicketType type, DateTimeOffset start) =>
        type.IsByDate ? new DateTimeOffset(start.AddDays(type.DayCount - 1).Date.AddHours(23).AddMinutes(59).AddSeconds(59), start.Offset) : null;

    public LongTicketType PassType(int id) =>
        Data.LongTicketTypes.FirstOrDefault(x => x.Id == id)
        ?? throw new ApiError(ErrorCodes.UnknownPassType, "Неизвестный вид проездного");

    public static void CheckAmount(int amount, int? price)
    {
        if (amount <= 0 || (price.HasValue && amount != price.Value))
            throw new ApiError(ErrorCodes.WrongPrice, "Цена не совпадает с тарифом, обновите тарифы");
    }

    /// <summary>Takes one ride from the rider's pass, which must be in force on the route.</summary>
    public LongTicket RideOnPass(Account account, int passId, Trip trip)
    {
        var index = Passes.FindIndex(x => x.Phone == account.Phone && x.Pass.Id == passId);
        if (index < 0)
            throw new ApiError(ErrorCodes.PassNotUsable, "Проездной не найден");
        var (phone, operationId, pass) = Passes[index];
        var now = DateTimeOffset.Now;
        if (!IsInForce(pass, now))
            throw new ApiError(ErrorCodes.PassNotUsable, "Проездной израсходован или истек");
        if (!Data.PassValidOnRoute(pass.LongTicketTypeId, trip))
            throw new ApiError(ErrorCodes.PassNotUsable, "Проездной не действует на этом маршруте");
        var type = PassType(pass.LongTicketTypeId);
        pass = pass with
        {
            RemainingTravelCount = pass.RemainingTravelCount - 1,
            EndDateTime = pass.EndDateTime ?? EndOfTerm(type, now),
            DateFirstUse = pass.DateFirstUse ?? now,
            DateLastUse = now
        };
        pass = pass with { IsActive = IsInForce(pass, now) };
        Passes[index] = (phone, operationId, pass);
        return pass;
    }

    public static bool IsInForce(LongTicket pass, DateTimeOffset now) =>
        pass.Status == LongTicketPaymentStatus.Confirmed
        && (pass.RemainingTravelCount ?? 1) > 0
        && (pass.EndDateTime ?? now) >= now;

    public string CheckUrl(string baseUrl, string kind, int id) => $"{baseUrl}/stub/checks/{kind}/{id}";
}
