/*
 * Observable collection of ticket rows that also carries a header string, built once from a header
 * and an initial sequence of rows.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TransportMobileClient.ViewModels
{
    /// <summary>
    /// Группа билетов за один день
    /// </summary>
    public class TicketGroup : ObservableCollection<TicketRow>
    {
        public string DateHeader { get; }

        public TicketGroup(string dateHeader, IEnumerable<TicketRow> rows)
            : base(rows)
        {
            DateHeader = dateHeader;
        }
    }
}
