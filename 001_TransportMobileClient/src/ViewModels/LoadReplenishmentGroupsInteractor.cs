/*
 * Builds the replenishment history for the verified phone number as month-by-month groups and
 * keeps a local repository in step with the server. Run reads the stored rows and asks the server
 * only for records after the highest stored id. It saves whatever arrives through
 * AddOrReplaceRange, then regroups everything stored for that phone. Server failures are logged
 * and folded into a result flag instead of being thrown, so stored history is still returned. An
 * exception reaches the caller only when nothing is stored and the download failed.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Server.Client;
using Server.Client.Models;
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels
{
    public class LoadReplenishmentGroupsInteractor : InteractorBase, ILoadReplenishmentGroupsInteractor
    {
        private static readonly NLog.ILogger Log = TransportMobileClient.Utils.Logs.Get<LoadReplenishmentGroupsInteractor>();
        
        private readonly SqliteRepository _rep;
        private readonly IUserDataStorage _userData;
        private readonly IServerClient _server;
        /// <summary>
        /// Must stay below Log, because static initializers run in textual order and GetRuCulture
        /// may write to Log, which has to be set already.
        /// </summary>
        private static readonly System.Globalization.CultureInfo RuCulture = GetRuCulture();

        public LoadReplenishmentGroupsInteractor(SqliteRepository rep, IServerClient server, IUserDataStorage userData)
        {
            _rep = rep;
            _server = server;
            _userData = userData;
        }

        /// <summary>
        /// Runs the whole sequence on the thread pool. When isFirstTime is set and rows are already
        /// stored, it returns them at once with no server call; otherwise it syncs first.
        /// </summary>
        public Task<List<ReplenishmentGroup>> Run(bool isFirstTime)
        {
            return Task.Run(async () =>
            {
                var phoneNumber = await _userData.GetVerifiedPhoneNumber();
                TransportMobileClient.Storage.Replenishment? savedReplenishmentWithMaxId = null;

                if (isFirstTime)
                {
                    var existingOldGroups = await GroupByDateAllSavedReplenishments(phoneNumber);

                    if (existingOldGroups.Count > 0)
                    {
                        return existingOldGroups;
                    }
                }

                // Null when nothing is stored for this phone, so the request then carries a null
                // FromId.
                savedReplenishmentWithMaxId = await GetSavedReplenishmentWithMaxId(phoneNumber);

                var newReplenishmentsResult = await GetNewReplenishments(savedReplenishmentWithMaxId?.Id, phoneNumber);

                // Skipped when nothing new arrived; after a failed download Value is empty, so
                // nothing is written either.
                if (newReplenishmentsResult.Value.Length != 0)
                {
                    await SaveNewReplenishments(newReplenishmentsResult.Value);
                }

                // Regrouped from storage rather than from the download, so old and new rows come
                // back together.
                var finalGroups = await GroupByDateAllSavedReplenishments(phoneNumber);

                // A failed download alone is not fatal: any earlier rows are returned, and the
                // call throws only for an empty store combined with a failed request.
                return finalGroups.Count == 0 && newReplenishmentsResult.WasError
                    ? throw new Exception("Ошибка загрузки истории пополнений с сервера")
                    : finalGroups;
            });
        }

        async private Task<TransportMobileClient.Storage.Replenishment?> GetSavedReplenishmentWithMaxId(string phoneNumber)
        {
            return await _rep.Replenishments.WithMaxId(phoneNumber);
        }

        /// <summary>
        /// Catches every exception from the request or the mapping and turns it into an empty array
        /// with WasError set, leaving Run to decide whether the failure matters.
        /// </summary>
        async private Task<NewReplenishmentsLoadingResult> GetNewReplenishments(int? fromId, string phoneNumber)
        {
            try
            {
                var response = await GetReplenishmentsFromServer(phoneNumber, fromId);
                var storageObjects = response.Replenishments.Select(x => ReplenishmentMapper.ToStorage(x, phoneNumber)).ToArray();

                return new NewReplenishmentsLoadingResult(storageObjects, WasError: false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка загрузки истории пополнений с сервера");
                return new NewReplenishmentsLoadingResult(Array.Empty<TransportMobileClient.Storage.Replenishment>(), WasError: true);
            }
        }

        /// <summary>
        /// Sends the stored tariffs version and the current device time along with the phone and
        /// starting id; no cancellation token is offered.
        /// </summary>
        async private Task<GetReplenishmentsResponse> GetReplenishmentsFromServer(string phoneNumber, int? fromId)
        {
            var actualTariffsFileVersion = await _rep.KeyValues.GetTariffsVersion();

            var req = new GetReplenishmentsRequest()
            {
                FromId = fromId,
                PhoneNumber = phoneNumber,
                TariffsFileVersion = actualTariffsFileVersion,
                DeviceTime = DateTimeOffset.Now,
            };

            return await _server.GetReplenishments(req, CancellationToken.None);
        }

        async private Task SaveNewReplenishments(IReadOnlyCollection<TransportMobileClient.Storage.Replenishment> newReplenishments)
        {
            Log.Debug($"Сохранены новые пополнения в истории пополнений: Count={newReplenishments.Count}");
            
            await _rep.Replenishments.AddOrReplaceRange(newReplenishments);
        }

        /// <summary>
        /// LINQ GroupBy keeps keys in order of first appearance and rows in source order, so both
        /// orders follow what ByPhone returns. Rows from the same month and year share one key.
        /// </summary>
        async private Task<List<ReplenishmentGroup>> GroupByDateAllSavedReplenishments(string phoneNumber)
        {
            return (await _rep.Replenishments.ByPhone(phoneNumber))
                .Select(x => new ReplenishmentRow(x))
                .GroupBy(x => GetDateString(x.DateStart))
                .Select(x => new ReplenishmentGroup(x.Key, x))
                .ToList();
        }

        /// <summary>
        /// Formats the date as the full month name plus a four-digit year in RuCulture, then
        /// uppercases only the first character, so a month name that starts in lowercase gains a
        /// capital. The date is formatted in its own offset and is not converted to local time.
        /// </summary>
        private static string GetDateString(DateTimeOffset date)
        {
            var str = date.ToString("MMMM yyyy", RuCulture);
            var first = char.ToUpper(str[0]).ToString();
            var rest = str.Substring(1, str.Length - 1);
            return first + rest;
        }
        /// <summary>
        /// If the culture lookup throws, the failure is logged and the current culture is used, so
        /// month names may then come out in another language.
        /// </summary>
        private static System.Globalization.CultureInfo GetRuCulture()
        {
            try
            {
                return System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
            }
            catch (Exception)
            {
                Log.Error("Не удалось получить CultureInfo ru-RU");
                return System.Globalization.CultureInfo.CurrentCulture;
            }
        }
        /// <summary>
        /// Value is empty whenever WasError is true.
        /// </summary>
        private record NewReplenishmentsLoadingResult(TransportMobileClient.Storage.Replenishment[] Value, bool WasError);
    }
}
