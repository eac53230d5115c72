using System.Runtime.Serialization;

namespace Server.Client.Models
{
    /// <summary>
    /// Обычный запрос с необходимостью указания идентификатора плательщика услуг
    /// </summary>
    [DataContract]
    public record WithCarrierStandardRequest : BaseDeviceRequest
    {
        /// <summary>
        /// Идентификатор плательщика услуг операторов интернет услуг.
        /// </summary>
        [DataMember(Name="CarrierId", EmitDefaultValue=false)]
        public int CarrierId { get; set; }
    }
}
