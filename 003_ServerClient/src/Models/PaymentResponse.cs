namespace Server.Client.Models
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// Server reply to a payment report. Every member has EmitDefaultValue = false, so false flags,
	/// zero versions, null strings and a default ServerTicketTime are left out when serialized; a
	/// reader cannot tell "absent" from "false" or "0", and an unset ServerTicketTime reads as
	/// DateTimeOffset.MinValue rather than failing.
	/// </summary>
	[DataContract]
	public record PaymentResponse : BaseResponse
	{
		/// <summary>
		/// Идентификатор билета.
		/// </summary>
		[DataMember(Name = "TicketId", EmitDefaultValue = false)]
		public string TicketId { get; set; }

		/// <summary>
		/// Идентификатор изображения.
		/// </summary>
		[DataMember(Name = "PictureId", EmitDefaultValue = false)]
		public string PictureId { get; set; }

		/// <summary>
		/// Идентификатор цвета.
		/// </summary>
		[DataMember(Name = "PictureColorId", EmitDefaultValue = false)]
		public string PictureColorId { get; set; }

		/// <summary>
		/// Заблокировано ли устройство.
		/// </summary>
		[DataMember(Name = "IsDeviceBlocked", EmitDefaultValue = false)]
		public bool IsDeviceBlocked { get; set; }

		/// <summary>
		/// Версия ПО клиента на сервере
		/// </summary>
		[DataMember(Name = "CurrentClientSoftwareVersion", EmitDefaultValue = false)]
		public int CurrentClientSoftwareVersion { get; set; }

		/// <summary>
		/// Минимальная версия ПО клиента, разрешённая к использованию на сервере
		/// </summary>
		[DataMember(Name = "MinimumAllowedClientSoftwareVersion", EmitDefaultValue = false)]
		public int MinimumAllowedClientSoftwareVersion { get; set; }

		/// <summary>
		/// Версия текущего файла с тарифами на сервере
		/// </summary>
		[DataMember(Name = "ServerTariffsFileVersion", EmitDefaultValue = false)]
		public int ServerTariffsFileVersion { get; set; }

		/// <summary>
		/// Время с сервера, используемое при генерации билета, с таймзоной
		/// </summary>
		[DataMember(Name = "ServerTicketTime", EmitDefaultValue = false)]
		public DateTimeOffset ServerTicketTime { get; set; }

		/// <summary>
		/// URL для проверки корректности билета
		/// </summary>
		[DataMember(Name = "CheckURL", EmitDefaultValue = false)]
		public string CheckURL { get; set; }
	}
}
