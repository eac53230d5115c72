using System.Runtime.Serialization;

namespace Server.Client.Models
{
    /// <summary>
    /// Общий ответ на запросы к АПИ сервера
    /// </summary>
    [DataContract]
    public record ServerResponse : BaseResponse
    {
        /// <summary>
        /// Заблокирован ли аккаунт?
        /// </summary>
        [DataMember(Name="IsDeviceBlocked", EmitDefaultValue=false)]
        public bool IsDeviceBlocked { get; set; }

        /// <summary>
        /// Текущая версия клиентского ПО
        /// </summary>
        [DataMember(Name="CurrentClientSoftwareVersion", EmitDefaultValue=false)]
        public int CurrentClientSoftwareVersion { get; set; }

        /// <summary>
        /// Минимально допустимая версия клиентского ПО
        /// </summary>
        [DataMember(Name="MinimumAllowedClientSoftwareVersion", EmitDefaultValue=false)]
        public int MinimumAllowedClientSoftwareVersion { get; set; }

        /// <summary>
        /// Версия серверного файла тарифов
        /// </summary>
        [DataMember(Name="ServerTariffsFileVersion", EmitDefaultValue=false)]
        public int ServerTariffsFileVersion { get; set; }
    }
}
