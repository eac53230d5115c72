using System.Runtime.Serialization;

namespace Server.Client.Models
{
    /// <summary>
    /// Ответ на запрос получения состояния регистрации телеграмма
    /// </summary>
    [DataContract]
    public record RegisterTelegramLinkStatusResponse : RegisterNewDeviceResponse
    {
        /// <summary>
        /// Состояние регистрации
        /// </summary>
        [DataMember(Name="LinkStatus", EmitDefaultValue=false)]
        public TelegramRegistrationStatusEnm LinkStatus { get; set; }

        /// <summary>
        /// Описание текущего статуса
        /// </summary>
        [DataMember(Name="LinkStatusDescription", EmitDefaultValue=false)]
        public string LinkStatusDescription { get; set; }
    }
}
