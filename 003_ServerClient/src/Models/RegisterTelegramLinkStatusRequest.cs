namespace Server.Client.Models
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Only the link is added to the base device fields; a null link is omitted from output.
	/// </summary>
	[DataContract]
	public record RegisterTelegramLinkStatusRequest : BaseDeviceRequest
	{
		/// <summary>
		/// Ссылка для регистрации Telegram аккаунта
		/// </summary>
		[DataMember(Name = "TelegramRegisterLink", EmitDefaultValue = false)]
		public string TelegramRegisterLink { get; set; }
	}
}
