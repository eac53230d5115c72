using System.Runtime.Serialization;

namespace Server.Client.Models
{
    /// <summary>
    /// Запрос на пополнениие через СБП
    /// </summary>
    [DataContract]
    public record StartReplenishmentRequest : BaseDeviceRequest
    {
        /// <summary>
        /// Сумма к пополнению в копейках
        /// </summary>
        [DataMember(Name="Amount", EmitDefaultValue=false)]
        public int Amount { get; set; }

        /// <summary>
        /// Идентификатор транзакции уникальный у клиента
        /// </summary>
        [DataMember(Name="ClientTransactionId", EmitDefaultValue=false)]
        public string ClientTransactionId { get; set; }

        /// <summary>
        /// Способ пополнения. См. класс ReplenishmentSource
        /// </summary>
        [DataMember(Name="Source", EmitDefaultValue=false)]
        public int Source { get; set; }

        /// <summary>
        /// Код региона гео-локации устройства или 0 если она отключена
        /// </summary>
        [DataMember(Name="RegionCode", EmitDefaultValue=false)]
        public int RegionCode { get; set; }

        /// <summary>
        /// URL перехода для оплаты.
        /// </summary>
        public string RedirectUrl { get; set; }
    }
}
