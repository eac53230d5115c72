namespace Server.Client.Models
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Registration reply. EmitDefaultValue = false drops false, zero and null values, so a first
	/// registration sends no AlreadyRegistered and no ReRegisterTimes.
	/// </summary>
	[DataContract]
	public record RegisterNewDeviceResponse : BaseResponse
	{
		/// <summary>
		/// Absent from the payload when null.
		/// </summary>
		[DataMember(Name = "ServerId", EmitDefaultValue = false)]
		public string ServerId { get; set; }

		/// <summary>
		/// Было ли устройство уже зарегистрировано
		/// </summary>
		[DataMember(Name = "AlreadyRegistered", EmitDefaultValue = false)]
		public bool AlreadyRegistered { get; set; }

		/// <summary>
		/// Количество повторных регистраций данного устройства
		/// </summary>
		[DataMember(Name = "ReRegisterTimes", EmitDefaultValue = false)]
		public int ReRegisterTimes { get; set; }

		/// <summary>
		/// Заблокировано ли устройство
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
		/// Флаг, обозначающий, что это аккаунт со старой схемой работы (балансом)
		/// </summary>
		[DataMember(Name = "OldLitepassUser", EmitDefaultValue = false)]
		public bool OldLitepassUser { get; set; }

		/// <summary>
		/// Сохраненный баланс OldLitepassUser пользователя
		/// </summary>
		[DataMember(Name = "OldBalance", EmitDefaultValue = false)]
		public int? OldBalance { get; set; }
	}
}
