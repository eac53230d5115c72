/*
 * Declares local storage for user data: unverified and verified phone numbers, client and device
 * ids, the registration number, wallet balance, signature key, region, preferred bank schema,
 * auto-replenishment flag, bank commission and a Telegram link. It extends ISignatureKeyProvider,
 * so the key written by SaveSignatureKey is read back through GetSignatureKey.
 */
using System;
using System.Threading.Tasks;
using TransportMobileClient.Annotations;
using TransportMobileClient.Services;

namespace TransportMobileClient.Storage
{
    public interface IUserDataStorage : ISignatureKeyProvider
    {
        // Здесь нет обращений к серверу
        Task<bool> HasUnverifiedPhoneNumber();
        Task SaveUnverifiedPhoneNumber(string phoneNumber);
        Task<string> GetUnverifiedPhoneNumber();
        Task<bool> HasVerifiedPhoneNumber();

        Task SaveVerifiedPhoneNumber(
            string phoneNumber,
            string clientId,
            string deviceId,
            int registrationNumber);

        Task<string> GetVerifiedPhoneNumber();
        Task<int> GetRegistrationNumber();
        Task<string> GetClientId();
        Task<string> GetDeviceId();
        /// <summary>
        /// The id sent with a registration request, kept until SaveVerifiedPhoneNumber saves it again.
        /// </summary>
        Task SaveDeviceId(string deviceId);
        Task UpdateWalletBalance(decimal walletBalance, DateTimeOffset lastChangedAt);
        Task<WalletBalance> GetWalletServerBalance();
        Task<decimal> GetWalletBalance(string phoneNumber);
        Task ClearUserData();
        Task SaveSignatureKey(string signatureKey);

        Task<int> GetRegionId();
        Task SaveRegionId(int regionId);
        Task<string> GetPreferredBankSchema();
        Task SavePreferredBankSchema(string schema);
        /// <summary>
        /// The result can be null as well as true or false, so callers need a branch for each of
        /// the three cases.
        /// </summary>
        Task<bool?> IsAutoReplenishmentEnabled();
        Task SaveAutoReplenishmentEnabled(bool isAutoReplenishmentEnabled);
        Task<decimal?> GetBankCommission();
        Task SaveBankCommission(decimal value);
        Task SaveTelegramLink(string link, string fullPhoneNumber);

        /// <summary>
        /// The awaited TelegramRegInfo may be null, so check it before use.
        /// </summary>
        [ItemCanBeNull]
        Task<TelegramRegInfo> GetTelegramLink();

        Task DeleteTelegramLink();
    }
}
