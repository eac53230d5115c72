using System.Runtime.Serialization;

namespace Server.Client.Models
{
    /// <summary>
    /// Ответ на запрос регистрации нового аккаунта на Телергамм
    /// </summary>
    [DataContract]
    public record RegisterTelegramNewDeviceResponse : ServerResponse
    {
        /// <summary>
        /// Ссылка для перехода на Телеграмм-бот
        /// </summary>
        [DataMember(Name="TelegramRegisterLink", EmitDefaultValue=false)]
        public string TelegramRegisterLink { get; set; }
    }
}
