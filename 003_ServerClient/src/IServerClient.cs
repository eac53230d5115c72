/*
 * Interface for asynchronous server calls covering device registration, login, files, balance,
 * payments, replenishment, long tickets, vehicles and routes, regions, SBP link info and direct
 * payments. Each method takes a request model and returns a task of a response model, either the
 * shared ServerResponse or a call-specific type. Most calls accept a CancellationToken.
 * RegisterNewDevice, RegisterTelegramNewDevice, ConfirmRegistration, RegisterTelegramLinkStatus,
 * ResendSMS, StartReplenishment, SendProblemAndLogInfo, GetVehicleNumbers, SetAutoReplenishment
 * and GetSbpLinkInfo do not, so they cannot be cancelled through this interface.
 */
using Server.Client.Models;
using System.Threading;
using System.Threading.Tasks;
using Server.Client.Models.Data;
using Server.Client.Models.DirectPayment;

namespace Server.Client
{
    public interface IServerClient
    {
        Task<ServerResponse> RegisterNewDevice(RegisterNewDeviceRequest request);
        /// <summary>
        /// Takes the same request type as RegisterNewDevice but returns a Telegram-specific
        /// response instead of ServerResponse.
        /// </summary>
        Task<RegisterTelegramNewDeviceResponse> RegisterTelegramNewDevice(RegisterNewDeviceRequest request);
        Task<RegisterNewDeviceResponse> ConfirmRegistration(ConfirmRegistrationRequest request);
        Task<RegisterTelegramLinkStatusResponse> RegisterTelegramLinkStatus(RegisterTelegramLinkStatusRequest request);
        Task<ServerResponse> Login(LoginRequest request, CancellationToken cancellationToken);
        Task<ServerResponse> ResendSMS(StandartRequest request);
        Task<GetFilesResponse> GetFiles(GetFilesRequest request, CancellationToken cancellationToken);
        Task<GetBalanceResponse> GetBalance(GetBalanceRequest request, CancellationToken cancellationToken);
        Task<PaymentResponse> Payment(PaymentRequest request, CancellationToken cancellationToken);
        Task<StartReplenishmentResponse> StartReplenishment(StartReplenishmentRequest request);
        Task<CheckIfPaymentExistsResponse> CheckIfPaymentExists(CheckIfPaymentExistsRequest request, CancellationToken cancel);
        /// <summary>
        /// Log data travels as a separate byte array beside the request model.
        /// </summary>
        Task<SendProblemAndLogInfoResponse> SendProblemAndLogInfo(SendProblemAndLogInfoRequest request, byte[] logs);
        Task<GetVehicleNumbersResponse> GetVehicleNumbers(WithCarrierStandardRequest request);
        Task<ServerResponse> SetAutoReplenishment(SetAutoReplenishmentRequest request);
        Task<GetAvailableLongTicketTypesResponse> GetAvailableLongTicketTypes(GetAvailableLongTicketTypesRequest request, CancellationToken cancel);
        Task<PurchaseLongTicketResponse> PurchaseLongTicket(PurchaseLongTicketRequest request, CancellationToken cancel);
        Task<GetLongTicketsResponse> GetLongTickets(GetLongTicketsRequest request, CancellationToken cancel);
        Task<GetReplenishmentsResponse> GetReplenishments(GetReplenishmentsRequest request, CancellationToken cancel);
        Task<ServerResponse> CloseAccount(CloseAccountRequest request, CancellationToken cancel);
        /// <summary>
        /// Uses BaseDeviceRequest rather than a dedicated request type.
        /// </summary>
        Task<GetRegionsListResponse> GetRegionList(BaseDeviceRequest request, CancellationToken cancel);
        Task<GetVehicleRouteResponse> GetVehicleRoute(GetVehicleRouteRequest request, CancellationToken cancel);
        Task<GetSbpLinkInfoResponse> GetSbpLinkInfo(GetSbpLinkInfoRequest request);
        /// <summary>
        /// All direct payment calls from here on take a CancellationToken, and long tickets have
        /// their own start method.
        /// </summary>
        Task<DirectPaymentStartResponse> StartDirectPayment(DirectPaymentStartRequest request, CancellationToken cancel);
        Task<DirectPaymentStartLongTicketResponse> StartDirectPaymentLongTicket(DirectPaymentStartLongTicketRequest request, CancellationToken cancel);
        Task<DirectPaymentStatusResponse> GetDirectPaymentStatus(DirectPaymentStatusRequest request, CancellationToken cancel);
        Task<DirectPaymentCancelResponse> CancelDirectPayment(DirectPaymentCancelRequest request, CancellationToken cancel);
        Task<DirectPaymentSubscribeOnCarrierResponse> SubscribeDirectPaymentOnCarrier(DirectPaymentSubscribeOnCarrierRequest request, CancellationToken cancel);
        /// <summary>
        /// These two use the generic StandartRequest, and unsubscribe returns only the shared
        /// ServerResponse.
        /// </summary>
        Task<ServerResponse> UnsubscribeDirectPaymentFromAllCarriers(StandartRequest request, CancellationToken cancel);
        Task<DirectPaymentActiveSubscribesResponse> GetDirectPaymentActiveSubscriptions(StandartRequest request, CancellationToken cancel);
    }
}
