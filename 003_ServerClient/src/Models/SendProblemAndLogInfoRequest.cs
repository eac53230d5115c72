using System.Runtime.Serialization;

namespace Server.Client.Models
{
    /// <summary>
    /// Запрос для отправки информации о проблеме и лог файле
    /// </summary>
    [DataContract]
    public record SendProblemAndLogInfoRequest : BaseDeviceRequest
    {
        /// <summary>
        /// Описание проблемы от разработчика
        /// </summary>
        [DataMember(Name="Description", EmitDefaultValue=true)]
        public string Description { get; set; }

        /// <summary>
        /// Размер файла лога
        /// </summary>
        [DataMember(Name="LogFileSize", EmitDefaultValue=true)]
        public int LogFileSize { get; set; }

        /// <summary>
        /// Информация телефона и устройства.
        /// </summary>
        [DataMember(Name="DeviceData", EmitDefaultValue=true)]
        public DeviceData DeviceData { get; set; }
    }
}
