using System.Runtime.Serialization;

namespace Server.Client.Models
{
    /// <summary>
    /// Обычный запрос
    /// </summary>
    [DataContract]
    public record StandartRequest : BaseDeviceRequest
    {
    }
}
