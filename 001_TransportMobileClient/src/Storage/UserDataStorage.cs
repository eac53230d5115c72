/*
 * Persists the user's registration state and settings as strings in Xamarin.Essentials
 * SecureStorage, with one entry per constant in Keys. Numbers, booleans and decimals are written
 * as text and parsed back on read. A missing entry yields null or 0. An unreadable entry either
 * throws ApplicationException or is logged and replaced with a default, depending on the getter.
 * The shown wallet balance combines the stored server balance with the negative balance that the
 * ticket repository reports for the time after the server's last change. Saving a region clears
 * the stored bank commission and then publishes SavedRegionIdUpdated through the event bus.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Threading.Tasks;
using NLog;
using TransportMobileClient.Events;
using TransportMobileClient.Services;
using TransportMobileClient.Utils;
using Xamarin.Essentials;

namespace TransportMobileClient.Storage;

public class UserDataStorage : IUserDataStorage, ISignatureKeyProvider
{
    private static readonly ILogger Log = Logs.Get<UserDataStorage>();
    
    /// <summary>
    /// Consulted only by GetWalletBalance, for the amount accumulated after the server balance's
    /// timestamp.
    /// </summary>
    private readonly TicketRepository _storage;
    /// <summary>
    /// Used only to announce region changes from SaveRegionId.
    /// </summary>
    private readonly IEvents _events;

    /// <summary>
    /// Key names of SecureStorage entries; ClearAll removes every entry the app stored, not just
    /// these keys.
    /// </summary>
    private static class Keys
    {
        /// <summary>
        /// Номер телефона, который введен пользователем, но который пока не верифицирован.
        /// AKA PhoneNumberEntered
        /// </summary>
        public const string UnverifiedPhoneNumber = "User.UnverifiedPhoneNumber";
        public const string PhoneNumber = "User.PhoneNumber";
        public const string ClientId = "User.ClientId";
        public const string DeviceId = "User.DeviceId";
        public const string WalletBalance = "User.WalletBalance";
        public const string RegistrationNumber = "User.RegistrationNumber";
        public const string SignatureKey = "User.SignatureKey";
        public const string RegionId = "User.RegionId";
        public const string PreferredBankSchema = "User.PreferredBankSchema";
        public const string IsAutoReplenishmentEnabled = "User.IsAutoReplenishmentEnabled";
        public const string BankCommission = "User.BankCommission";
        public const string TelegramRegLink = "User.Reg.TelegramLink";
        public const string TelegramRegPhoneNumber = "User.Reg.PhoneNumber";
    }
    
    public UserDataStorage(TicketRepository storage, IEvents events)
    {
        _storage = storage;
        _events = events;
    }

    [return:NotNull]
    public async Task<bool> HasVerifiedPhoneNumber()
    {
        // Возможно потом появятся другие состояния, по которым можно определить.
        return await HasPhoneNumberInSecureStorage();
    }

    /// <summary>
    /// Only the presence of the verified phone key counts; its content is not inspected.
    /// </summary>
    private async Task<bool> HasPhoneNumberInSecureStorage()
    {
        var phoneNumber = await SecureStorage.GetAsync(Keys.PhoneNumber);
        return phoneNumber != null;
    }

    [Pure]
    public async Task SaveVerifiedPhoneNumber(string phoneNumber, string clientId, string deviceId, int registrationNumber)
    {
        // The phone number is written last, so once HasVerifiedPhoneNumber sees it, the device id,
        // client id and registration number writes before it have completed; a failure midway
        // leaves the user unverified.
        await SecureStorage.SetAsync(Keys.DeviceId, deviceId);
        await SecureStorage.SetAsync(Keys.ClientId, clientId);
        await SecureStorage.SetAsync(Keys.RegistrationNumber, registrationNumber.ToString(CultureInfo.InvariantCulture));
        await SecureStorage.SetAsync(Keys.PhoneNumber, phoneNumber);
    }

    [Pure]
    public async Task<string?> GetVerifiedPhoneNumber()
    {
        return await SecureStorage.GetAsync(Keys.PhoneNumber);
    }

    [Pure]
    public async Task<bool> HasUnverifiedPhoneNumber()
    {
        return await SecureStorage.GetAsync(Keys.UnverifiedPhoneNumber) != null;
    }

    [Pure]
    public async Task SaveUnverifiedPhoneNumber(string phoneNumber)
    {
        await SecureStorage.SetAsync(Keys.UnverifiedPhoneNumber, phoneNumber);
    }

    [Pure]
    public async Task<string?> GetUnverifiedPhoneNumber()
    {
        return await SecureStorage.GetAsync(Keys.UnverifiedPhoneNumber);
    }

    public async Task<int> GetRegistrationNumber()
    {
        var registrationNumberString = await SecureStorage.GetAsync(Keys.RegistrationNumber);
        // A missing entry reads as 0, while stored text that is not an integer throws
        // ApplicationException wrapping the parse error.
        if (registrationNumberString is null)
        {
            return 0;
        }

        try
        {
            return int.Parse(registrationNumberString, CultureInfo.InvariantCulture);
        }
        catch (Exception e)
        {
            throw new ApplicationException($"Не удалось разобрать '{registrationNumberString}' как номер регистрации", e);
        }
    }
    
    public async Task<string?> GetClientId()
    {
        return await SecureStorage.GetAsync(Keys.ClientId);
    }

    public async Task<string?> GetDeviceId()
    {
        return await SecureStorage.GetAsync(Keys.DeviceId);
    }

    /// <summary>
    /// Overwrites only the device id and leaves the rest of the verified registration untouched.
    /// </summary>
    public Task SaveDeviceId(string deviceId)
    {
        return SecureStorage.SetAsync(Keys.DeviceId, deviceId);
    }

    public async Task UpdateWalletBalance(decimal walletBalance, DateTimeOffset lastChangedAt)
    {
        // Stored as balance and Unix seconds joined by one space, e.g. 150.50 and a time of 1000
        // seconds give "150.50 1000"; the sub-second part of the timestamp is dropped.
        await SecureStorage.SetAsync(Keys.WalletBalance, walletBalance.ToString(CultureInfo.InvariantCulture) + " "
            + lastChangedAt.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture));
    }

    public async Task<WalletBalance?> GetWalletServerBalance()
    {
        var value = await SecureStorage.GetAsync(Keys.WalletBalance);
        if (value is null)
        {
            return null;
        }
        try
        {
            // For the stored value above this yields ["150.50", "1000"]; a value without a second
            // part makes values[1] throw, and the catch turns that into ApplicationException like
            // any parse error.
            var values = value.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            var balance = decimal.Parse(values[0], CultureInfo.InvariantCulture);
            var date = DateTimeOffset.FromUnixTimeSeconds(long.Parse(values[1], CultureInfo.InvariantCulture));
            return new WalletBalance(balance, date);
        }
        catch (Exception e)
        {
            throw new ApplicationException($"Не удалось разобрать '{value}' как баланс кошелька", e);
        }
    }
    
    [Pure]
    public async Task<decimal> GetWalletBalance(string phoneNumber)
    {
        var value = await GetWalletServerBalance();
        // Without a stored server balance the result is 0 and the repository is not queried.
        if (value is null)
        {
            return 0.00m;
        }
        var serverBalance = value.Value;
        var serverBalanceLastChangedAt = value.ActualizationDate;
        // The repository receives the server balance's timestamp, so only activity after it
        // affects the result; e.g. a server balance of 100 and a repository figure of 30 give 100
        // - 30 = 70.
        var negativeBalance = await _storage.GetNegativeBalance(phoneNumber, serverBalanceLastChangedAt);
        // Вычитать надо именно так. Сервер присылает сумму поездки отрицательной, поэтому уменьшаем на это.
        return serverBalance - negativeBalance;
    }

    /// <summary>
    /// Completes synchronously and wipes every SecureStorage entry, not just the keys above.
    /// </summary>
    public Task ClearUserData()
    {
        ClearAll();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Static so it can run without an instance; afterwards registration data, keys and settings
    /// are all gone, so HasVerifiedPhoneNumber returns false.
    /// </summary>
    public static void ClearAll()
    {
        SecureStorage.RemoveAll();
    }

    public Task SaveSignatureKey(string signatureKey)
    {
        return SecureStorage.SetAsync(Keys.SignatureKey, signatureKey);
    }

    public Task<string?> GetSignatureKey()
    {
        return SecureStorage.GetAsync(Keys.SignatureKey);
    }

    public async Task<int> GetRegionId()
    {
        var regionIdString = await SecureStorage.GetAsync(Keys.RegionId);
        if (regionIdString is null)
        {
            return 0;
        }

        // Unlike GetRegistrationNumber, a bad value does not throw: any text ToIntOrDefault maps
        // to 0, including a stored 0, is logged as an error and 0 is returned, the same value as
        // for a missing entry.
        var regionId = regionIdString.ToIntOrDefault(0);
        if (regionId == 0)
        {
            Log.Error($"Не удалось разобрать '{regionIdString}' как код региона");
        }

        return regionId;
    }

    public async Task SaveRegionId(int regionId)
    {
        await SecureStorage.SetAsync(Keys.RegionId, regionId.ToString());
        // The commission is removed after the new region is stored, so GetBankCommission returns
        // null until a commission is saved again; the event is published last, so subscribers read
        // the new region.
        SecureStorage.Remove(Keys.BankCommission);
        Log.Debug($"Saved region id: {regionId}");
        _events.Publish<SavedRegionIdUpdated>();
    }

    public Task<string?> GetPreferredBankSchema()
    {
        return SecureStorage.GetAsync(Keys.PreferredBankSchema);
    }

    public async Task SavePreferredBankSchema(string schema)
    {
        await SecureStorage.SetAsync(Keys.PreferredBankSchema, schema);
        Log.Debug("Saved preferred bank schema: " + schema);
    }

    public async Task<bool?> IsAutoReplenishmentEnabled()
    {
        var enabled = await SecureStorage.GetAsync(Keys.IsAutoReplenishmentEnabled);
        // bool.Parse accepts the "True"/"False" text written by the save below and throws on
        // anything else; a missing entry gives null, meaning the setting was never saved.
        return enabled != null ? bool.Parse(enabled) : null;
    }

    public async Task SaveAutoReplenishmentEnabled(bool isAutoReplenishmentEnabled)
    {
        await SecureStorage.SetAsync(Keys.IsAutoReplenishmentEnabled, isAutoReplenishmentEnabled.ToString());
    }

    public async Task<decimal?> GetBankCommission()
    {
        var commissionString = await SecureStorage.GetAsync(Keys.BankCommission);
        if (commissionString is null)
        {
            return null;
        }

        // A missing entry and an unparseable one both yield null; only the unparseable one is
        // logged.
        var commission = commissionString.ToDecimalOrNull();
        if (commission == null)
        {
            Log.Error($"Не удалось разобрать '{commissionString}' как банковскую комиссию");
        }
        return commission;
    }

    public async Task SaveBankCommission(decimal commission)
    {
        await SecureStorage.SetAsync(Keys.BankCommission, commission.ToString(CultureInfo.InvariantCulture));
        Log.Debug($"Saved bank commission: {commission}");
    }

    public async Task SaveTelegramLink(string link, string fullPhoneNumber)
    {
        // Kept as two separate entries; GetTelegramLink treats the phone number as the marker that
        // a link was saved.
        await SecureStorage.SetAsync(Keys.TelegramRegLink, link);
        await SecureStorage.SetAsync(Keys.TelegramRegPhoneNumber, fullPhoneNumber);
    }

    public async Task<TelegramRegInfo?> GetTelegramLink()
    {
        var link = await  SecureStorage.GetAsync(Keys.TelegramRegLink);
        var fullPhoneNumber = await SecureStorage.GetAsync(Keys.TelegramRegPhoneNumber);
        // Only a missing phone number yields null; if the phone number is present but the link
        // entry is missing, the result carries a null link.
        if (fullPhoneNumber is null)
        {
            return null;
        }

        return new TelegramRegInfo(link, fullPhoneNumber);
    }

    public Task DeleteTelegramLink()
    {
        // Removal is synchronous, so the returned task is already completed.
        SecureStorage.Remove(Keys.TelegramRegPhoneNumber);
        SecureStorage.Remove(Keys.TelegramRegLink);
        return Task.CompletedTask;
    }
}
