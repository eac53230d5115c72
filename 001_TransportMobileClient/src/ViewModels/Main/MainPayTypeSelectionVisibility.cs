/*
 * Answers whether a recent pass-paid ride matches the current one. It returns false when there is
 * no pass for payment. Otherwise it reads tickets the verified phone number paid with a pass in
 * the past hour and returns true at the first one on the same vehicle whose pass has no count
 * limit or has delayed activation. Each rejected ticket is logged with its reason.
 */
using System;
using System.Threading.Tasks;
using TransportMobileClient.Services.Workers;
using TransportMobileClient.Services.Workers.TicketSender;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels.Main
{
    public class MainPayTypeSelectionVisibility
    {
        private static readonly NLog.ILogger Log = Logs.Get<MainPayTypeSelectionVisibility>();

        private readonly SqliteRepository _rep;
        private readonly IUserDataStorage _userData;

        public MainPayTypeSelectionVisibility(SqliteRepository rep, IUserDataStorage userData)
        {
            _rep = rep;
            _userData = userData;
        }

        public async Task<bool> Invoke(PassForPayment passForPayment, string selectedVehicleId)
        {
            if (passForPayment == null)
            {
                Log.Debug("Invoke(): result=false (нет проездного для оплаты)");
                return false;
            }

            var ticketRepository = _rep.Tickets;

            var phone = await _userData.GetVerifiedPhoneNumber();
            // The window runs from one hour before now; at 14:30 it includes tickets from 13:30
            // on.
            var recentTickets = await ticketRepository.GetRecentTicketsPayedWithPass(phone,
                DateTimeOffset.Now.AddHours(-1));

            // Stops at the first match. An empty list gives false.
            foreach (var recentTicket in recentTickets)
            {
                if (await CheckRecentTicket(recentTicket, selectedVehicleId))
                    return true;
            }

            return false;
        }

        private async Task<bool> CheckRecentTicket(Ticket recentTicket, string selectedVehicleId)
        {

            // A null PassId becomes 0 through GetValueOrDefault and is looked up as id 0. A pass
            // that is not found rejects the ticket.
            var pass = await _rep.Passes.ById(recentTicket.PassId.GetValueOrDefault());

            if (pass == null)
            {
                return LogFalseResult(recentTicket, $"не найден проездной с PassId={recentTicket.PassId.GetValueOrDefault()}");
            }

            // An ordinal string comparison, so two null vehicle ids count as the same vehicle.
            if (recentTicket.VehicleId != selectedVehicleId)
            {
                return LogFalseResult(recentTicket, "разные ТС: " +
                                                    $"OldVehicleId={recentTicket.VehicleId} " +
                                                    $"NewVehicleId={selectedVehicleId}");
            }

            var hasNoLimit = !pass.IsByCount;
            var isDelayedActivation = pass.IsDelayedActivation;
            // A count-limited pass with immediate activation gives false; either an unlimited pass
            // or delayed activation gives true.
            var result = hasNoLimit || isDelayedActivation;

            Log.Debug($"Recent ticket checking: result={result} " +
                      $"hasNoLimit={hasNoLimit} isDelayedActivation={isDelayedActivation}");

            return result;
        }

        /// <summary>
        /// Always returns false, so callers can return its result directly after logging.
        /// </summary>
        private static bool LogFalseResult(Ticket recentTicket, string reason)
        {
            Log.Debug("Recent ticket checking: result=false Ticket=" + recentTicket.ForLog() + $" ({reason})");
            return false;
        }
    }
}
