/*
 * Wraps a stored replenishment record for display in a list, with its amount, its date in local
 * time, a label for manual or automatic top-up and its bank name.
 */
using System;
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels
{
    public record ReplenishmentRow
    {
        private readonly Replenishment _source;
        public Replenishment Source => _source;
        public ReplenishmentRow(
            Replenishment replenishment)
        {
            _source = replenishment;
        }
        public decimal Amount => Source.Amount;
        public DateTimeOffset DateStart => Source.DateAdded.ToLocalTime();
        public string Type
        {
            get
            {
                if (!Source.IsAutoReplenishment)
                    return "Пополнение счета";
                else
                    return "Автопополнение";
            }
        }
        /// <summary>
        /// A null bank name becomes an empty string, so bindings never receive null.
        /// </summary>
        public string BankName => Source.BankName ?? "";
    }
}
