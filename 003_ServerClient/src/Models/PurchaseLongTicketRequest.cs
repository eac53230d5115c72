namespace Server.Client.Models
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// Multi-trip ticket purchase request. Members use plain DataMember, so default values are
	/// still written out. ClientStartOperationTime is nullable, so leaving it unset leaves it out of
	/// the message (nulls are not written) instead of sending a default timestamp. The record is immutable after
	/// construction because properties are init-only.
	/// </summary>
	[DataContract]
	public record PurchaseLongTicketRequest : BaseDeviceRequest
	{
		/// <summary>
		/// UUID операции оплаты
		/// </summary>
		[DataMember]
		public Guid OperationId { get; init; }

		/// <summary>
		/// Идентификатор типа длинного билета
		/// </summary>
		[DataMember]
		public int LongTicketTypeId { get; init; }

		/// <summary>
		/// Количество для длинного билета
		/// </summary>
		[DataMember]
		public int Amount { get; init; }

		/// <summary>
		/// Серия длинного билета в виде строки
		/// </summary>
		[DataMember]
		public string Series { get; init; }

		/// <summary>
		/// Номер длинного билета
		/// </summary>
		[DataMember]
		public int Number { get; init; }

		/// <summary>
		/// Время начала операции, выставленное на клиенте
		/// </summary>
		[DataMember]
		public DateTimeOffset? ClientStartOperationTime { get; init; }
	}
}
