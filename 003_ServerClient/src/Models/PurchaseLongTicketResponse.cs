namespace Server.Client.Models
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// Purchase reply; plain DataMember means a missing ServerTicketTime deserializes as
	/// DateTimeOffset.MinValue.
	/// </summary>
	[DataContract]
	public record PurchaseLongTicketResponse : ServerResponse
	{
		/// <summary>
		/// Время, записанное в билет
		/// </summary>
		[DataMember]
		public DateTimeOffset ServerTicketTime { get; set; }

		/// <summary>
		/// Идентификатор длинного билета
		/// </summary>
		[DataMember]
		public string LongTicketId { get; set; }

		/// <summary>
		/// URL для проверки корректности билета
		/// </summary>
		[DataMember]
		public string CheckURL { get; set; }
	}
}
