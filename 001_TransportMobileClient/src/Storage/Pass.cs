using System;
using SQLite;
using TransportMobileClient.Utils;

namespace TransportMobileClient.Storage
{
	/// <summary>
	///     Описывает одну локальную запись о проездном.
	/// </summary>
	[Table("Passes")]
	public record Pass
	{
		/// <summary>
		/// Must match the Table attribute above, since migrations use this constant to check
		/// columns.
		/// </summary>
		public const string TableName = "Passes";

		/// <summary>
		///     Уникальный идентификатор типа проездного.
		/// </summary>
		[PrimaryKey]
		public int Id { get; set; }

		/// <summary>
		///     Дата добавления проездного.
		/// </summary>
		[NotNull]
		public DateTimeOffset DateAdded { get; set; }

		/// <summary>
		///     Уникальный идентификатор перевозчика.
		/// </summary>
		[NotNull]
		public int CarrierId { get; set; }

		/// <summary>
		///     Наименование типа проездного.
		/// </summary>
		[NotNull]
		public string Name { get; set; }

		/// <summary>
		///     Описание типа проездного.
		/// </summary>
		[NotNull]
		public string Description { get; set; }

		/// <summary>
		///     Расширенное описание типа проездного.
		/// </summary>
		public string ExtendedDescription { get; set; }

		/// <summary>
		///     Стоимость типа проездного.
		/// </summary>
		[NotNull]
		public decimal Price { get; set; }

		/// <summary>
		///     Тип считается "по количеству"?
		/// </summary>
		[NotNull]
		public bool IsByCount { get; set; }

		/// <summary>
		///     Сколько поездок с момента использования?
		/// </summary>
		[NotNull]
		public int TravelCount { get; set; }

		/// <summary>
		///     Тип считается "по дате"?
		/// </summary>
		[NotNull]
		public bool IsByDate { get; set; }

		/// <summary>
		///     Сколько дней с момента активации?
		/// </summary>
		[NotNull]
		public int DayCount { get; set; }

		/// <summary>
		///     Приоритет отображения типа проездного.
		/// </summary>
		[NotNull]
		public int Priority { get; set; }

		/// <summary>
		///     Вид расчета даты окончания действия проездного до первого билета.
		/// </summary>
		public int? PropertiesAlgorithm { get; set; }

		/// <summary>
		///     Это отложенная активация?
		/// </summary>
		[NotNull]
		public bool IsDelayedActivation { get; set; }

		/// <summary>
		///     Активация через XX минут.
		/// </summary>
		public int? MinutesAfterActivation { get; set; }

		/// <summary>
		///     Минимальная версия приложения, в которой можно использовать тип проездного.
		/// </summary>
		public string MinDevVer { get; set; }

		/// <summary>
		///     Оплата сбоп для маршрута необходима.
		/// </summary>
		public bool PayBySbp { get; set; }
		
		/// <summary>
		///     Признак обязательности подпоездки.
		/// </summary>
		public bool SubTripRequire { get; set; }

		/// <summary>
		/// Returns null for passes not counted by date and for any algorithm other than 1 or 2,
		/// including a null PropertiesAlgorithm.
		/// </summary>
		public DateTimeOffset? CalculateEndDate(DateTimeOffset startDate)
		{
			if(!IsByDate)
			{
				return null;
			}
			switch(PropertiesAlgorithm)
			{
				case 1:
					return CalculateEndDateAlg1(startDate);
				case 2:
					return CalculateEndDateAlg2(startDate);
				default:
					return null;
			}
		}

		private DateTimeOffset CalculateEndDateAlg1(DateTimeOffset startDate)
		{
			// The start day counts as the first day, e.g. DayCount 30 from 1 March ends at
			// 23:59:59 on 30 March in the start date's offset. A DayCount of 0 ends the pass the
			// day before it starts.
			var result = startDate.AddDays(DayCount - 1);
			return new DateTimeOffset(result.Year, result.Month, result.Day, 23, 59, 59, startDate.Offset);
		}

		private DateTimeOffset CalculateEndDateAlg2(DateTimeOffset startDate)
		{
			// AddMonths clamps to the last day of a short month, e.g. 31 January moves to 28 or 29
			// February.
			var monthLater = startDate.AddMonths(1);
			var endOfDay = new DateTimeOffset(monthLater.Year, monthLater.Month, monthLater.Day, 23, 59, 59, startDate.Offset);
			// When the day of month carries over, e.g. 15 March to 15 April, the pass ends the day
			// before, at 23:59:59 on 14 April. A clamped date such as 28 February from 31 January
			// differs in day, so it is kept.
			if(endOfDay.Day == startDate.Day)
			{
				return endOfDay.AddDays(-1);
			}

			return endOfDay;
		}

	}
}
