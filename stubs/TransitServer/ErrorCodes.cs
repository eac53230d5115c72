// Stand-in for the ticketing server: the error codes it answers with (listed in README.md).
namespace TransitServer;

public static class ErrorCodes
{
    public const int BadRequest = 1;
    public const int BadSignature = 2;
    public const int DeviceNotRegistered = 3;
    public const int WrongCode = 10;
    public const int NoCodeRequested = 11;
    public const int TooManyWrongCodes = 12;
    public const int InsufficientFunds = 20;
    public const int UnknownRoute = 21;
    public const int WrongPrice = 22;
    public const int PassNotUsable = 23;
    public const int UnknownPassType = 24;
    public const int UnknownCarrier = 25;
    public const int OperationCancelled = 26;
    public const int UnknownDirectPayment = 30;
    public const int DirectPaymentNotCancellable = 31;
    public const int WrongAmount = 32;
    public const int UnknownSbpLink = 40;
    public const int LogSizeMismatch = 50;

    /// <summary>001 logs the rider out on this code: the operator blocked the account.</summary>
    public const int AccountBlocked = 100;

    /// <summary>001 logs the rider out on this code: the account was registered again on another device.</summary>
    public const int MovedToAnotherDevice = 1000;
}

/// <summary>An answer with an ErrorCode, which ServerClient turns into a ResponseErrorException.</summary>
public class ApiError : Exception
{
    public ApiError(int code, string description) : base(description) => Code = code;

    public int Code { get; }
}
