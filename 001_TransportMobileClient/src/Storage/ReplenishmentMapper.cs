/*
 * Converts server replenishment DTOs into storage rows. The phone number comes from the caller,
 * not from the DTO. The amount is converted from kopeks to rubles with KopeksToRubs. The status is
 * translated by ToStorage on the status enum.
 */
using System;
using Server.Client.Models;
using TransportMobileClient.Utils;
using ReplenishmentDTO = Server.Client.Models.ReplenishmentDTO;
using ReplenishmentStatusDTO = Server.Client.Models.ReplenishmentStatusDTO;

namespace TransportMobileClient.Storage
{
	internal static class ReplenishmentMapper
	{
		public static Replenishment ToStorage(this ReplenishmentDTO r, string phoneNumber) => new Replenishment()
		{
			Id = r.Id,
			PhoneNumber = phoneNumber,
			DateAdded = r.DateAdded,
			LastStatusDateTime = r.LastStatusDateTime,
			Amount = r.Amount.KopeksToRubs(),
			IsAutoReplenishment = r.IsAutoReplenishment,
			BankName = r.BankName,
			Status = r.Status.ToStorage()
		};

		/// <summary>
		/// Maps each listed DTO status to the storage status of the same name.
		/// </summary>
		public static ReplenishmentStatus ToStorage(this ReplenishmentStatusDTO s)
		{
			ReplenishmentStatus mapped;
			switch (s)
			{
				case ReplenishmentStatusDTO.New:
					mapped = ReplenishmentStatus.New;
					break;
				case ReplenishmentStatusDTO.ProcessedSuccess:
					mapped = ReplenishmentStatus.ProcessedSuccess;
					break;
				case ReplenishmentStatusDTO.BankError:
					mapped = ReplenishmentStatus.BankError;
					break;
				case ReplenishmentStatusDTO.ExternalSystemError:
					mapped = ReplenishmentStatus.ExternalSystemError;
					break;
				case ReplenishmentStatusDTO.AutoNew:
					mapped = ReplenishmentStatus.AutoNew;
					break;
				case ReplenishmentStatusDTO.AutoSentToBank:
					mapped = ReplenishmentStatus.AutoSentToBank;
					break;
				// Any status without a case here throws ArgumentOutOfRangeException, so mapping
				// that whole replenishment fails instead of storing an unknown value.
				default:
					throw new ArgumentOutOfRangeException(nameof(s), s, "Неподдерживаемый статус пополнения");
			}

			return mapped;
		}
	}
}
