using System.Runtime.Serialization;

namespace Server.Client.Models
{
    /// <summary>
    /// Запрос на установку автоматического пополения счета в момент произведения оплаты
    /// </summary>
    [DataContract]
    public record SetAutoReplenishmentRequest : BaseDeviceRequest
    {
        /// <summary>
        /// Нужно ли использовать данный функционал
        /// </summary>
        [DataMember(Name="UseAutoReplenishment", EmitDefaultValue=true)]
        public bool UseAutoReplenishment { get; set; }
    }
}
