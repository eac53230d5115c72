using System.Runtime.Serialization;

namespace Server.Client.Models
{
    /// <summary>
    /// Ответ на отправку информации о проблем и лога
    /// </summary>
    [DataContract]
    public record SendProblemAndLogInfoResponse : BaseResponse
    {
    }
}
