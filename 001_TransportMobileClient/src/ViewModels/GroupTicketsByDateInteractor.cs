/*
 * Loads the tickets stored for a phone number on a background task and groups them into display
 * sections by the calendar date on which each ticket starts. Each group gets a header: a fixed
 * word for today or yesterday relative to the device clock, otherwise the date as day.month.year.
 * Groups follow the order in which their first ticket appears, and tickets inside a group keep
 * their stored order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    public class GroupTicketsByDateInteractor : InteractorBase, IGroupTicketsByDateInteractor
    {
        private readonly IDeviceTime _deviceTime;
        private readonly SqliteRepository _rep;

        public GroupTicketsByDateInteractor(IDeviceTime deviceTime, SqliteRepository rep)
        {
            _deviceTime = deviceTime;
            _rep = rep;
        }

        public Task<List<TicketGroup>> Run(string phone)
        {
            // Task.Run keeps the database read and the grouping off the calling thread.
            return Task.Run(() => RunInBackground(phone));
        }

        private async Task<List<TicketGroup>> RunInBackground(string phone)
        {
            var tickets = await _rep.Tickets.GetTicketsByPhone(phone);
            return GroupByDate(tickets);
        }

        private List<TicketGroup> GroupByDate(List<Ticket> tickets)
        {
            // now is read once, so every header is judged against the same moment.
            var now = _deviceTime.Now();

            var ticketRows = tickets.Select(t => new TicketRow(t, _deviceTime));
            // The key is only the Date part of DateStart, so tickets from any hour of the same day
            // fall into one group.
            var groups = ticketRows.GroupBy(t => t.DateStart.Date);

            var allGroups = new List<TicketGroup>();
            foreach (var group in groups)
            {
                var groupHeader = GetGroupHeader(group.Key, now);
                allGroups.Add(new TicketGroup(groupHeader, new ObservableCollection<TicketRow>(group)));
            }

            return allGroups;
        }

        private static string GetGroupHeader(DateTime groupDate, DateTimeOffset now)
        {
            // Использую константы, а не локу, ибо кушать не просит. Причем здесь локализация.
            if (groupDate == now.Date)
            {
                return "СЕГОДНЯ";
            }

            // Example: with now on day 10, a group dated day 9 gets the yesterday header, and a
            // group dated day 8 falls through to the dd.MM.yyyy form.
            if (groupDate == now.Date.AddDays(-1))
            {
                return "ВЧЕРА";
            }

            return groupDate.ToString("dd.MM.yyyy");
        }
    }
}
