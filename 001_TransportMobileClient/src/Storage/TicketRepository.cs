/*
 * Stores, cancels and queries tickets in SQLite through the BaseRepository helpers, and keeps the
 * RemainingTravelCount of each linked active pass in step. Tickets come in three kinds. A row with
 * no PassId is a single fare. A row with both PassId and ActivePassId is a trip paid from a pass.
 * A row with PassId but no ActivePassId is a pass purchase. When a ticket uses an active pass, the
 * ticket write and the pass counter change run in one transaction, so they commit or fail
 * together. Balances are summed with raw SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;

namespace TransportMobileClient.Storage
{
    public class TicketRepository : BaseRepository<Ticket>
    {
        #region CtorAndOverrides ///=====================================================================================
        public TicketRepository(SqliteStorage storage) : base(storage) { }
        #endregion CtorAndOverrides
        
        #region Methods ///==============================================================================================
        
        /// <summary>
        /// A ticket with no ActivePassId is a plain insert. Otherwise the insert and a decrement of
        /// one on that pass run in one transaction. A pass whose RemainingTravelCount is NULL is
        /// left unchanged.
        /// </summary>
        public async Task AddNew(Ticket newTicket)
        {
            if (!newTicket.ActivePassId.HasValue)
                await Add(newTicket);
            else
                await Db.RunInTransactionAsync(c =>
                {
                    c.Insert(newTicket);
                    c.Execute($"UPDATE ActivePasses SET RemainingTravelCount = RemainingTravelCount - 1 WHERE Id = ? AND RemainingTravelCount IS NOT NULL",
                        newTicket.ActivePassId);
                });
        }

        public async Task Cancel(Ticket ticket)
        {
            // This sets the state on the caller's object before saving, so the caller sees
            // Cancelled even if the write then fails.
            ticket.State = TicketState.Cancelled;

            if (!ticket.ActivePassId.HasValue)
                await Update(ticket);
            else
                await Db.RunInTransactionAsync(c =>
                {
                    c.Update(ticket);
                    c.Execute($"UPDATE ActivePasses SET RemainingTravelCount = RemainingTravelCount + 1 WHERE Id = ? AND RemainingTravelCount IS NOT NULL",
                        ticket.ActivePassId);
                });
        }
        
        /// <summary>
        /// Returns single fares and trips paid from a pass, but not pass purchases. The highest Id
        /// comes first.
        /// </summary>
        public Task<List<Ticket>> GetTicketsByPhone(string phoneNumber) 
            => Table().Where(x => x.PhoneNumber == phoneNumber && (x.PassId == null || (x.PassId != null && x.ActivePassId != null))).OrderByDescending(x => x.Id).ToListAsync();
        /// <summary>
        /// Returns the pass purchases left out by GetTicketsByPhone, newest Id first.
        /// </summary>
        public Task<List<Ticket>> GetPassBuyingsByPhone(string phoneNumber)
            => Table().Where(x => x.PhoneNumber == phoneNumber && x.PassId != null && x.ActivePassId == null).OrderByDescending(x => x.Id).ToListAsync();
        /// <summary>
        /// Returns the pass purchase with the highest Id, or null if there is none.
        /// </summary>
        public Task<Ticket> GetLastPassBuying(string phoneNumber)
            => Table().Where(x => x.PhoneNumber == phoneNumber && x.PassId != null && x.ActivePassId == null).OrderByDescending(x => x.Id).FirstOrDefaultAsync();
        public Task<Ticket> ById(int id) => Table().Where(x => x.Id == id).FirstOrDefaultAsync();
        public Task<Ticket> ByOrderNumber(int orderNumber) => Table().Where(x => x.OrderNumber == orderNumber).FirstOrDefaultAsync();

        /// <summary>
        /// Unlike the UI query below, this one takes any kind of ticket, pass purchases included.
        /// Only cancelled rows are left out.
        /// </summary>
        public Task<Ticket> GetLastTicket(string phoneNumber)
            => Table().Where(x => x.PhoneNumber == phoneNumber && x.State != TicketState.Cancelled).OrderByDescending(x => x.Id).FirstOrDefaultAsync();

        /// <summary>
        /// All three reads run in one transaction, so the count and both tickets come from the same
        /// snapshot. maxDate is an exclusive lower bound on DateStart. The result is set inside the
        /// lambda and is only read after the await.
        /// </summary>
        public async Task<LastTicketForUI> GetLastTicketForUI(string phoneNumber, DateTimeOffset maxDate)
        {
            LastTicketForUI result = null;
            await Db.RunInTransactionAsync(db =>
            {
                var uiTicket = db.Table<Ticket>().Where(x =>
                        x.DateStart > maxDate && x.PhoneNumber == phoneNumber && x.State != TicketState.Cancelled &&
                        (x.PassId == null || (x.PassId != null && x.ActivePassId != null))).OrderByDescending(x => x.Id)
                    .FirstOrDefault();
                var ticketsCount = db.Table<Ticket>().Where(x =>
                        x.DateStart > maxDate && x.PhoneNumber == phoneNumber && x.State != TicketState.Cancelled &&
                        (x.PassId == null || (x.PassId != null && x.ActivePassId != null)))
                    .Count();
                // This read has no date or kind filter, so it can return an older ticket or a pass
                // purchase that UiTicket leaves out.
                var ticket = db.Table<Ticket>().Where(x => x.PhoneNumber == phoneNumber && x.State != TicketState.Cancelled)
                        .OrderByDescending(x => x.Id)
                        .FirstOrDefault();

                result = new LastTicketForUI(uiTicket, ticket, ticketsCount);
            });
            return result;
        }

        /// <summary>
        /// Returns rows still waiting on the server, oldest Id first.
        /// </summary>
        public Task<Ticket[]> GetUnsentTickets()
            => Table().Where(x => x.State == TicketState.Unsent || x.State == TicketState.CancellationRequested).OrderBy(x => x.Id).ToArrayAsync();

        /// <summary>
        /// Confirmed rows count only after actualizationDate; Unsent and CancellationRequested
        /// rows always count. Pass trips and direct payments are excluded, and ifnull yields 0 when
        /// no row matches.
        /// </summary>
        public Task<decimal> GetNegativeBalance(string phoneNumber, DateTimeOffset actualizationDate)
            => Db.ExecuteScalarAsync<decimal>(
                "SELECT ifnull(SUM(Price), 0) FROM Tickets WHERE PhoneNumber = ? AND ActivePassId IS NULL AND IsDirectPayment != 1 AND " +
                "((State = ? AND ServerTime > ?) OR State = ? OR State = ?)",
                phoneNumber, TicketState.Confirmed, actualizationDate, TicketState.Unsent,
                TicketState.CancellationRequested);

        /// <summary>
        /// Both bounds are exclusive. Unlike GetNegativeBalance, this query keeps pass trips and
        /// direct payments.
        /// </summary>
        public Task<decimal> GetNegativeConfirmedBalance(string phoneNumber, DateTimeOffset serverDateStart, DateTimeOffset serverDateEnd)
            => Db.ExecuteScalarAsync<decimal>(
                "SELECT ifnull(SUM(Price), 0) FROM Tickets WHERE PhoneNumber = ? AND State = ? AND ServerTime > ? AND ServerTime < ?",
                phoneNumber, TicketState.Confirmed, serverDateStart, serverDateEnd);
        
        public async Task<bool> UpdateTicketAsCancellationRequested(int id)
        {
            // The conditional update only moves Unsent rows. It returns false for a missing id
            // or any other state.
            var count = await Db.ExecuteAsync(
                "UPDATE Tickets SET State = ? WHERE Id = ? AND State = ?",
                TicketState.CancellationRequested, id, TicketState.Unsent);
            // For example, an Unsent row with Id 7 gets count 1 and returns true. Calling again
            // for Id 7 then matches nothing and returns false.
            return count > 0;
        }

        public async Task CreateDemoTickets(string phoneNumber)
        {
            // All existing rows are deleted before the demo rows are added.
            await DeleteAll();
            var now = DateTimeOffset.Now;
            // The loop runs from 49 down to 0 and creates 50 tickets, oldest first, so Id grows
            // with date.
            for (int i = 49; i >= 0; i--)
            {
                // Row 0 is now and row 1 is 30 minutes earlier. Later rows go back i*6 hours, so
                // i=2 is 12 hours back and i=49 is 294 hours back. Price runs from 149 down to
                // 100, and OrderNumber runs from 50 down to 1.
                var date = i == 0 ? now : (i == 1 ? now.AddMinutes(-30) : now.AddHours(-i * 6));
                var newTicket = new Ticket
                {
                    RegionId = i, CarrierId = i, RouteId = i, TransactionId = Guid.NewGuid(),
                    RouteName = "№303A Автовокзал - с. Пионерское", PhoneNumber = phoneNumber,
                    SerialNumber = "5550000000-03", OrderNumber = i + 1,
                    OrganizationName = "АО \"Пример-Транспорт\" г.Примерск",
                    DateStart = date, Price = 100 + i, StartBusStop = "Автовокзал",
                    EndBusStop = "с. Пионерское", VehicleId = "У787НА48",
                    WalletNumber = "123456789", 
                };
                await Add(newTicket);
            }
        }

        /// <summary>
        /// Returns non-cancelled trips paid from a pass with DateStart after maxDate, newest Id
        /// first. The read is filled inside the transaction lambda.
        /// </summary>
        public async Task<List<Ticket>> GetRecentTicketsPayedWithPass(string phone, DateTimeOffset maxDate)
        {
            List<Ticket> result = null;
            await Db.RunInTransactionAsync(db =>
            {
                result = db.Table<Ticket>().Where(x => x.DateStart > maxDate && x.PhoneNumber == phone &&
                                            x.State != TicketState.Cancelled && x.PassId != null && x.ActivePassId != null)
                    .OrderByDescending(x => x.Id)
                    .ToList();
            });

            return result;
        }
        #endregion Methods
    }

    /// <summary>
    /// UiTicket and Ticket are null when no row matches, and TicketsCount is then 0.
    /// </summary>
    public record LastTicketForUI(Ticket UiTicket, Ticket Ticket, int TicketsCount);
}
