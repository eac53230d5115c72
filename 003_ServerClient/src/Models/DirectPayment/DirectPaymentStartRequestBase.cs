/*
 * Abstract data-contract base for requests that start a direct payment. Derived records, such as
 * the subscribe-status request, inherit these fields along with those of StandartRequest.
 */
using System;
using System.Runtime.Serialization;

namespace Server.Client.Models.DirectPayment
{
    /// <summary>
    /// Запрос на процесс оплаты
    /// </summary>
    [DataContract]
    public abstract record DirectPaymentStartRequestBase : StandartRequest
    {
        [DataMember] public Guid OperationId { get; set; }
        /// <summary>
        /// Сумма в копейках
        /// </summary>
        [DataMember] public int Amount { get; set; }
        /// <summary>
        /// Nullable, so the client start time and region code may be left unset.
        /// </summary>
        [DataMember] public DateTimeOffset? ClientStartOperationTime { get; set; }
        [DataMember] public int? RegionCode { get; set; }
        [DataMember] public bool InitSubscribe { get; set; }
    }
}
