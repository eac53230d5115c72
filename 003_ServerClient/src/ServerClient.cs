/*
 * Sends every API call as a signed HTTP POST and turns the JSON reply into a typed response or an
 * exception. Each public method only picks a request type, a response type and a path under
 * api/v1, then hands off to PostJson or, for the log upload, to PostMultipart. Both serialize the
 * request, have the sign service sign the exact UTF-8 body bytes, attach the result as an
 * X-Signature header and call SendRequest. A reply fails with HttpRequestException on a
 * non-success status, or with ResponseErrorException when its ErrorCode is not zero.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using Server.Client.Models;
using Server.Client.Models.DirectPayment;
using Server.Client.Utils;
using ILogger = NLog.ILogger;

namespace Server.Client
{
    public class ServerClient : IServerClient
    {
        /// <summary>
        /// The logger is static, so all instances write through one logger named after this class.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Both base addresses end in a slash, and every path is relative without a leading slash,
        /// so api/v1/Login resolves to the base address followed by api/v1/Login.
        /// </summary>
        public const string ServerUrl = "https://transit.example/";
        public const string TestServerUrl = "http://testsrv.transit.example/";

        /// <summary>
        /// One client per server, built once and reused by every call; SendRequest picks between
        /// them on each request.
        /// </summary>
        private readonly HttpClient _http;
        private readonly HttpClient _testHttp;
        private readonly ISignService _signService;
        private readonly ITestFlagStorage _testFlagStorage;

        /// <summary>
        /// The factory gets true for the production client and false for the test client, and each
        /// client then gets its own timeout and base address.
        /// </summary>
        public ServerClient(IHttpClientFactory httpClientFactory, ISignService signService,
            ITestFlagStorage testFlagStorage)
        {
            _signService = signService;
            _testFlagStorage = testFlagStorage;

            _http = httpClientFactory.Create(true);
            // The 30-second timeout applies to each request; when it elapses, PostAsync throws
            // TaskCanceledException instead of returning a response.
            _http.Timeout = TimeSpan.FromSeconds(30);
            _http.BaseAddress = new Uri(ServerUrl);

            _testHttp = httpClientFactory.Create(false);
            _testHttp.Timeout = TimeSpan.FromSeconds(30);
            _testHttp.BaseAddress = new Uri(TestServerUrl);
        }


        public Task<ServerResponse> RegisterNewDevice(RegisterNewDeviceRequest request)
        {
            return PostJson<RegisterNewDeviceRequest, ServerResponse>(
                request, "api/v1/RegisterNewDevice");
        }

        /// <summary>
        /// Sends the same request type as RegisterNewDevice; only the path and the response type
        /// differ.
        /// </summary>
        public Task<RegisterTelegramNewDeviceResponse> RegisterTelegramNewDevice(RegisterNewDeviceRequest request)
        {
            return PostJson<RegisterNewDeviceRequest, RegisterTelegramNewDeviceResponse>(
                request, "api/v1/RegisterTelegramNewDevice");
        }

        public Task<RegisterNewDeviceResponse> ConfirmRegistration(ConfirmRegistrationRequest request)
        {
            return PostJson<ConfirmRegistrationRequest, RegisterNewDeviceResponse>(
                request, "api/v1/ConfirmRegistration");
        }

        public Task<RegisterTelegramLinkStatusResponse> RegisterTelegramLinkStatus(
            RegisterTelegramLinkStatusRequest request)
        {
            return PostJson<RegisterTelegramLinkStatusRequest, RegisterTelegramLinkStatusResponse>(
                request, "api/v1/RegisterTelegramLinkStatus");
        }

        public Task<ServerResponse> Login(LoginRequest request, CancellationToken cancellationToken)
        {
            return PostJson<LoginRequest, ServerResponse>(request, "api/v1/Login", cancellationToken);
        }

        public Task<ServerResponse> ResendSMS(StandartRequest request)
        {
            return PostJson<StandartRequest, ServerResponse>(request, "api/v1/ResendSMS");
        }

        public Task<GetFilesResponse> GetFiles(GetFilesRequest request, CancellationToken cancellationToken)
        {
            return PostJson<GetFilesRequest, GetFilesResponse>(request, "api/v1/GetFiles", cancellationToken);
        }

        public Task<GetBalanceResponse> GetBalance(GetBalanceRequest request, CancellationToken cancellationToken)
        {
            return PostJson<GetBalanceRequest, GetBalanceResponse>(request, "api/v1/GetBalance", cancellationToken);
        }

        public Task<PaymentResponse> Payment(PaymentRequest request, CancellationToken cancellationToken)
        {
            return PostJson<PaymentRequest, PaymentResponse>(request, "api/v1/Payment", cancellationToken);
        }

        public Task<StartReplenishmentResponse> StartReplenishment(StartReplenishmentRequest request)
        {
            return PostJson<StartReplenishmentRequest, StartReplenishmentResponse>(
                request, "api/v1/StartReplenishment");
        }

        public Task<CheckIfPaymentExistsResponse> CheckIfPaymentExists(CheckIfPaymentExistsRequest request,
            CancellationToken cancel)
        {
            return PostJson<CheckIfPaymentExistsRequest, CheckIfPaymentExistsResponse>(
                request, "api/v1/CheckIfPaymentExists", cancel);
        }

        /// <summary>
        /// The log bytes travel as a file part named logs.zip beside the JSON part. No token is
        /// accepted, so the upload ends only on reply, failure or the client timeout.
        /// </summary>
        public Task<SendProblemAndLogInfoResponse> SendProblemAndLogInfo(
            SendProblemAndLogInfoRequest request, byte[] logs)
        {
            return PostMultipart<SendProblemAndLogInfoRequest, SendProblemAndLogInfoResponse>(
                request, "api/v1/SendProblemAndLogInfo", logs, "logs.zip", CancellationToken.None);
        }

        public Task<GetVehicleNumbersResponse> GetVehicleNumbers(WithCarrierStandardRequest request)
        {
            return PostJson<WithCarrierStandardRequest, GetVehicleNumbersResponse>(
                request, "api/v1/GetVehicleNumbers");
        }

        public Task<ServerResponse> SetAutoReplenishment(SetAutoReplenishmentRequest request)
        {
            return PostJson<SetAutoReplenishmentRequest, ServerResponse>(
                request, "api/v1/SetAutoReplenishment");
        }

        public Task<GetAvailableLongTicketTypesResponse> GetAvailableLongTicketTypes(
            GetAvailableLongTicketTypesRequest request, CancellationToken cancel)
        {
            return PostJson<GetAvailableLongTicketTypesRequest, GetAvailableLongTicketTypesResponse>(
                request, "api/v1/GetAvailableLongTicketTypes", cancel);
        }

        public Task<PurchaseLongTicketResponse> PurchaseLongTicket(PurchaseLongTicketRequest request,
            CancellationToken cancel)
        {
            return PostJson<PurchaseLongTicketRequest, PurchaseLongTicketResponse>(
                request, "api/v1/PurchaseLongTicket", cancel);
        }

        public Task<GetLongTicketsResponse> GetLongTickets(GetLongTicketsRequest request,
            CancellationToken cancel)
        {
            return PostJson<GetLongTicketsRequest, GetLongTicketsResponse>(
                request, "api/v1/GetLongTickets", cancel);
        }

        public Task<GetReplenishmentsResponse> GetReplenishments(GetReplenishmentsRequest request,
            CancellationToken cancel)
        {
            return PostJson<GetReplenishmentsRequest, GetReplenishmentsResponse>(
                request, "api/v1/GetReplenishments", cancel);
        }

        public Task<ServerResponse> CloseAccount(CloseAccountRequest request, CancellationToken cancel)
        {
            return PostJson<CloseAccountRequest, ServerResponse>(
                request, "api/v1/CloseAccount", cancel);
        }

        /// <summary>
        /// The server path is GetRegionsList, which differs from this method's name.
        /// </summary>
        public Task<GetRegionsListResponse> GetRegionList(BaseDeviceRequest request, CancellationToken cancel)
        {
            return PostJson<BaseDeviceRequest, GetRegionsListResponse>(
                request, "api/v1/GetRegionsList", cancel);
        }

        public Task<GetVehicleRouteResponse> GetVehicleRoute(GetVehicleRouteRequest request, CancellationToken cancel)
        {
            return PostJson<GetVehicleRouteRequest, GetVehicleRouteResponse>(
                request, "api/v1/GetVehicleRoute", cancel);
        }

        public Task<GetSbpLinkInfoResponse> GetSbpLinkInfo(GetSbpLinkInfoRequest request)
        {
            return PostJson<GetSbpLinkInfoRequest, GetSbpLinkInfoResponse>(request, "api/v1/GetSbpLinkInfo");
        }

        public Task<DirectPaymentStartResponse> StartDirectPayment(DirectPaymentStartRequest request,
            CancellationToken cancel)
        {
            return PostJson<DirectPaymentStartRequest, DirectPaymentStartResponse>(request,
                "api/v1/DirectPaymentStart", cancel);
        }

        public Task<DirectPaymentStartLongTicketResponse> StartDirectPaymentLongTicket(
            DirectPaymentStartLongTicketRequest request, CancellationToken cancel)
        {
            return
                PostJson<DirectPaymentStartLongTicketRequest, DirectPaymentStartLongTicketResponse>(request,
                    "api/v1/DirectPaymentStartLongTicket", cancel);
        }

        public Task<DirectPaymentStatusResponse> GetDirectPaymentStatus(DirectPaymentStatusRequest request,
            CancellationToken cancel)
        {
            return PostJson<DirectPaymentStatusRequest, DirectPaymentStatusResponse>(request,
                "api/v1/DirectPaymentStatus", cancel);
        }

        public Task<DirectPaymentCancelResponse> CancelDirectPayment(DirectPaymentCancelRequest request,
            CancellationToken cancel)
        {
            return PostJson<DirectPaymentCancelRequest, DirectPaymentCancelResponse>(request,
                "api/v1/DirectPaymentCancel", cancel);
        }

        public Task<DirectPaymentSubscribeOnCarrierResponse> SubscribeDirectPaymentOnCarrier(
            DirectPaymentSubscribeOnCarrierRequest request, CancellationToken cancel)
        {
            return
                PostJson<DirectPaymentSubscribeOnCarrierRequest, DirectPaymentSubscribeOnCarrierResponse>(request,
                    "api/v1/DirectPaymentSubscribeOnCarrier", cancel);
        }

        public Task<ServerResponse> UnsubscribeDirectPaymentFromAllCarriers(StandartRequest request,
            CancellationToken cancel)
        {
            return PostJson<StandartRequest, ServerResponse>(request,
                "api/v1/DirectPaymentUnSubscribeFromAllCarriers", cancel);
        }

        public Task<DirectPaymentActiveSubscribesResponse> GetDirectPaymentActiveSubscriptions(
            StandartRequest request, CancellationToken cancel)
        {
            return PostJson<StandartRequest, DirectPaymentActiveSubscribesResponse>(request,
                "api/v1/DirectPaymentActiveSubscribes", cancel);
        }

        /// <summary>
        /// Follows the same flow as the generic PostJson but sends multipart content. Here the
        /// token also goes to both Task.Run calls, so a token that is already cancelled ends the
        /// task as cancelled before serialization starts.
        /// </summary>
        private Task<TResponse> PostMultipart<TRequest, TResponse>(TRequest request, string url,
            byte[] file, string fileName, CancellationToken cancellationToken) where TResponse : BaseResponse
        {
            return Task.Run(async () =>
            {
                var requestData = await Task.Run(() => request.JsonSerialize(), cancellationToken).ConfigureAwait(false);

                var responseData =
                    await PostMultipart(url, requestData, file, fileName, cancellationToken).ConfigureAwait(false);

                var response = responseData.JsonDeserialize<TResponse>();
                // Only a 2xx reply gets this far. ErrorCode 0 means success; any other value, for
                // example 12, becomes ResponseErrorException(12, description).
                if (response.ErrorCode != 0)
                {
                    throw new ResponseErrorException(response.ErrorCode, response.ErrorDescription);
                }
                return response;
            }, cancellationToken);
        }

        /// <summary>
        /// Builds a form with two parts: "json" holds the signed request body and "file" holds the
        /// raw bytes under fileName. The signature covers only the JSON bytes, not the file.
        /// </summary>
        private async Task<string> PostMultipart(string url, string requestData, byte[] file, string fileName,
            CancellationToken cancellationToken)
        {
            var requestContent = new MultipartFormDataContent();
            var (jsonContent, signature) = await JsonToByteArrayContent(requestData);
            requestContent.Add(jsonContent, "json");
            // A null file array makes the MemoryStream constructor throw ArgumentNullException,
            // which faults the outer task.
            requestContent.Add(new StreamContent(new MemoryStream(file)), "file", fileName);
            // The signature header goes on the multipart content as a whole, while the JSON-only
            // path puts it on the body content itself.
            requestContent.Headers.Add("X-Signature", signature);
            return await SendRequest(url, requestData, cancellationToken, requestContent);
        }

        /// <summary>
        /// Overload for calls that take no token; with CancellationToken.None the request ends only
        /// on reply, failure or the 30-second timeout.
        /// </summary>
        private Task<TResponse> PostJson<TRequest, TResponse>(TRequest request, string url)
            where TResponse : BaseResponse
        {
            return PostJson<TRequest, TResponse>(request, url, CancellationToken.None);
        }

        private Task<TResponse> PostJson<TRequest, TResponse>(TRequest request, string url,
            CancellationToken cancellationToken)
            where TResponse : BaseResponse
        {
            // The token reaches only PostAsync inside SendRequest, so serialization, signing and
            // deserialization run whether or not it is cancelled.
            return Task.Run(async () =>
            {
                // Serialization uses the shared JsonSerializer settings, so the body is indented
                // JSON with null properties left out. That exact text is what gets signed, sent
                // and logged.
                var requestData =
                    await Task.Run(() => request.JsonSerialize()).ConfigureAwait(false);
                var responseData = await PostJson(url, requestData, cancellationToken).ConfigureAwait(false);

                // Deserialization uses the same settings, so DateTimeOffset fields go through
                // FixedIsoDateTimeOffsetConverter.
                var response = responseData.JsonDeserialize<TResponse>();
                if (response.ErrorCode != 0)
                {
                    throw new ResponseErrorException(response.ErrorCode, response.ErrorDescription);
                }

                return response;
            });
        }

        /// <summary>
        /// The header is added to the ByteArrayContent's own headers and is sent with the request
        /// next to Content-Type.
        /// </summary>
        private async Task<string> PostJson(string url, string requestData, CancellationToken cancellationToken)
        {
            var (jsonContent, signature) = await JsonToByteArrayContent(requestData);
            jsonContent.Headers.Add("X-Signature", signature);
            return await SendRequest(url, requestData, cancellationToken, jsonContent);
        }

        /// <summary>
        /// Encodes the JSON as UTF-8, marks it application/json and signs those same bytes, so the
        /// header matches the body byte for byte. The content and signature are returned together
        /// so each caller can put the header on whichever content object it posts.
        /// </summary>
        private async Task<(ByteArrayContent Content, string Signature)> JsonToByteArrayContent(string requestData)
        {
            var bytes = Encoding.UTF8.GetBytes(requestData);
            var jsonContent = new ByteArrayContent(bytes);
            jsonContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
            var signature = await _signService.CalculateSignature(bytes).ConfigureAwait(false);
            return (jsonContent, signature);
        }

        private async Task<string> SendRequest(string url, string requestData, CancellationToken cancellationToken,
            HttpContent requestContent)
        {
            // The test flag is read again on every request, so switching test mode affects the
            // next call without rebuilding ServerClient.
            var client = (await _testFlagStorage.IsTestMode() ? _testHttp : _http);
            // The full request JSON and the full response body are logged at Debug level,
            // including for failed statuses.
            Log.Debug($"POST {client.BaseAddress}{url}\n{requestData}");
            var response = await client
                .PostAsync(url, requestContent, cancellationToken).ConfigureAwait(false);

            // The body is read before EnsureSuccessStatusCode so an error reply is still logged.
            // On a non-success status the exception comes after logging and the body is dropped.
            var responseData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            Log.Debug($"{(int) response.StatusCode}({response.StatusCode})\n{responseData}");

            response.EnsureSuccessStatusCode();
            return responseData;
        }
    }
}
