/*
 * Polls the server for the wallet balance every 30 seconds, after a first wait of 5 seconds. A
 * BalanceUpdateRequired event cancels the shared _forceNext source and cuts the current wait
 * short. Each pass reads the verified phone number and the stored balance, then requests the
 * server balance with the local tariffs file version. When the value or the actualization date has
 * changed, the pass stores the new balance and publishes a BalanceUpdatedEvent with the computed
 * difference. The status-bar icon is shown after a successful reply and hidden after a failure or
 * when the loop ends. Stop cancels both the loop token and _forceNext, so a pending wait ends at
 * once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Server.Client;
using Server.Client.Models;
using TransportMobileClient.Events;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.Services.Workers
{
    /// <summary>
    /// Обновляет баланс кошелька, а также показывает и прячет иконку синхронизации на сервером в строке состояния.
    /// </summary>
    public class BalanceUpdaterServerWorker
    {
        private static readonly ILogger Log = Logs.Get<BalanceUpdaterServerWorker>();

        private readonly IServerClient _server;
        private readonly IUserDataStorage _userData;
        private readonly IEvents _events;
        private readonly INotificationManager _notificationManager;
        private readonly ITasking _tasking;
        private readonly SqliteRepository _rep;

        /// <summary>
        /// The normal pause between passes; a forced update ends it early.
        /// </summary>
        private static readonly TimeSpan IntervalBetweenIterations = TimeSpan.FromSeconds(30);
        private CancellationTokenSource _loopCts;
        private Task _loopTask;

        /// <summary>
        /// Guarded by _forceNextLock because the event handler and RecreateForceNext run on
        /// different threads.
        /// </summary>
        private CancellationTokenSource _forceNext;
        private readonly object _forceNextLock = new object();
        private IDisposable _balanceUpdateRequiredSubscription;

        public BalanceUpdaterServerWorker(SqliteRepository rep, IServerClient server, IUserDataStorage userData, IEvents events, INotificationManager notificationManager, ITasking tasking)
        {
            _rep = rep;
            _server = server;
            _userData = userData;
            _events = events;
            _notificationManager = notificationManager;
            _tasking = tasking;
        }

        public Task Start()
        {
            // A loop that is already started is returned as it is, and no second subscription is
            // made.
            if (_loopTask != null) return _loopTask;

            _loopCts?.Dispose();
            _loopCts = new CancellationTokenSource();

            // The force source must exist before the loop starts, because WaitBeforeLoop reads its
            // token immediately.
            RecreateForceNext();
            
            _balanceUpdateRequiredSubscription = _events.Subscribe<BalanceUpdateRequired>(_ =>
            {
                Log.Debug("Получен запрос на форсированное обновление баланса");
                lock (_forceNextLock) _forceNext?.Cancel();
            });

            return _loopTask = Task.Run(() => Loop(_loopCts.Token));
        }

        public async Task Stop()
        {
            // Cancelling _forceNext as well as the loop token wakes a loop parked in a delay, so
            // the await below does not wait out the 30 seconds.
            _loopCts.Cancel();
            lock (_forceNextLock) _forceNext?.Cancel();
            await _loopTask;
            _loopTask = null;
            _balanceUpdateRequiredSubscription.Dispose();
            _balanceUpdateRequiredSubscription = null;
            Log.Debug("! Фоновый запрос баланса завершен");
        }

        private async Task Loop(CancellationToken cancellation)
        {
            try
            {
                await WaitBeforeLoop(cancellation);
                
                // The waits below swallow a forced cancellation, so the loop notices Stop through
                // this check.
                while (!cancellation.IsCancellationRequested)
                {
                    try
                    {
                        try
                        {
                            var phoneNumber = await _userData.GetVerifiedPhoneNumber();
                            cancellation.ThrowIfCancellationRequested();
                            var balance =  await _userData.GetWalletServerBalance();
                            cancellation.ThrowIfCancellationRequested();
                            try
                            {
                                // The default of -1 is sent when no tariffs file version has been
                                // stored.
                                var version = await _rep.KeyValues.GetInt("TariffsFileVersion", -1);
                                var response = await _server.GetBalance(
                                    new GetBalanceRequest
                                    {
                                        PhoneNumber = phoneNumber,
                                        DeviceTime = DateTimeOffset.Now,
                                        TariffsFileVersion = version,
                                        Force = true
                                    }, cancellation);

                                // The icon is shown only after a successful server reply; every
                                // failure path hides it.
                                _notificationManager.ShowIcon();
                                
                                await SaveAutoReplenishmentFlagIfNotAlready(response.IsAutoReplenishmentEnabled, cancellation);
                                
                                // For example, a reply balance of 12345 kopeks becomes 123.45
                                // rubles.
                                var newBalance = response.Balance.KopeksToRubs();

                                DateTimeOffset actualizationDate = response.BalanceActualizationDateTime;
                                
                                // The balance is stored and the event published only when there
                                // was no stored balance, or when the value or the actualization
                                // date differs.
                                if (balance == null || balance.Value != newBalance || balance.ActualizationDate != actualizationDate)
                                {
                                    await _userData.UpdateWalletBalance(newBalance, actualizationDate);

                                    bool isInitialBalanceUpdate = balance == null;
                                    // On the first update there is no earlier date to query, so
                                    // the correction is 0.
                                    decimal negativeConfirmedBalanceDifference = isInitialBalanceUpdate 
                                        ? 0 
                                        : await _rep.Tickets.GetNegativeConfirmedBalance(phoneNumber, balance.ActualizationDate, actualizationDate);
                                    // For example, with a stored 100, a new 70 and a repository
                                    // result of 30, the difference is 70 − 100 + 30 = 0. On a
                                    // first update it equals the new balance.
                                    decimal balanceDifference = (newBalance - (balance?.Value ?? 0) + negativeConfirmedBalanceDifference);
                                    
                                    balance = new WalletBalance(newBalance, actualizationDate);

                                    _events.Publish(new BalanceUpdatedEvent(balance.Value, balanceDifference,
                                        response.IsLastReplenishmentAutomatic, response.IsAutoReplenishmentEnabled, isInitialBalanceUpdate));
                                }
                            }
                            catch (ResponseErrorException e)
                            {
                                Log.Error(e, "Ошибка запроса баланса");
                                // Only codes 100 and 1000 force a logout; any other server error
                                // is just logged, and the loop retries on the next pass.
                                switch (e.ErrorCode)
                                {
                                    case 100:
                                        _events.Publish(new LogoutMandatedByServerEvent("Ваш счет заблокирован Оператором системы."));
                                        break;
                                    case 1000:
                                        _events.Publish(new LogoutMandatedByServerEvent("Ваша учетная запись перенесена на новое устройство. Для активации счета на данном устройстве, пройдите регистрацию."));
                                        break;
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // A cancellation that did not come from this loop's token, such as a
                            // request timeout, is treated as a lost connection and the loop
                            // continues; the loop's own cancellation is rethrown to end it.
                            if (cancellation.IsCancellationRequested) throw;

                            Log.Error("Ошибка проверки баланса: нет связи с сервером");
                            _notificationManager.HideIcon();
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "Ошибка проверки баланса");
                            _notificationManager.HideIcon();
                        }
                    }
                    finally
                    {
                        // Runs after every pass, successful or failed, so errors are retried only
                        // after the interval or a forced update.
                        await WaitBetweenIterations();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Log.Debug("Фоновый запрос баланса завершается: отмена");
            }
            catch (Exception e)
            {
                Log.Error(e, "Ошибка остановки проверки баланса");
            }
            finally
            {
                try
                {
                    // Kept in its own try, so a failure to hide the icon is only logged and cannot
                    // escape the loop task that Stop awaits.
                    _notificationManager.HideIcon();
                    Log.Debug("Фоновый запрос баланса завершается");
                }
                catch (Exception e)
                {
                    Log.Error(e, "Ошибка прятания нотификации о состоянии сервера");
                }
            }
        }

        /// <summary>
        /// Stores the server's auto-replenishment flag only while no local value exists, and
        /// publishes AutoReplenishmentFlagFromServerSaved just that once. After that, the server's
        /// value is ignored here.
        /// </summary>
        private async Task SaveAutoReplenishmentFlagIfNotAlready(bool isAutoReplenishmentEnabled, CancellationToken cancel)
        {
            cancel.ThrowIfCancellationRequested();
            
            var savedAlready = await _userData.IsAutoReplenishmentEnabled();
            
            if (!savedAlready.HasValue)
            {
                await _userData.SaveAutoReplenishmentEnabled(isAutoReplenishmentEnabled);
                Log.Debug($"Сохранено значение флага автопополнения из запроса баланса: {isAutoReplenishmentEnabled}");

                _events.Publish<AutoReplenishmentFlagFromServerSaved>();
            }

            cancel.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Replaces the force source with a new, uncancelled one. It is called from Start and after
        /// any wait that a cancellation cut short.
        /// </summary>
        public void RecreateForceNext()
        {
            // The event handler cancels under the same lock, so it never meets a disposed source.
            lock (_forceNextLock)
            {
                _forceNext?.Dispose();
                _forceNext = new CancellationTokenSource();
            }
        }

        private async Task WaitBeforeLoop(CancellationToken cancel)
        {
            try
            {
                // The token is read at call time, so a source replaced later does not affect this
                // delay.
                await _tasking.Delay(TimeSpan.FromSeconds(5), _forceNext.Token);
            }
            catch (OperationCanceledException)
            {
                // Stop also cancels _forceNext and lands here; rethrowing when the loop token is
                // cancelled lets Loop exit before any request is made.
                if (cancel.IsCancellationRequested) throw;
                // A forced first request leaves the source cancelled; a fresh one keeps the next wait.
                RecreateForceNext();
            }
        }

        private async Task WaitBetweenIterations()
        {
            try
            {
                await _tasking.Delay(IntervalBetweenIterations, _forceNext.Token);
            }
            catch (OperationCanceledException)
            {
                // Runs for a forced update and for Stop alike; on Stop, the loop's while condition
                // ends the loop afterwards.
                RecreateForceNext();
            }
        }
    }
}
