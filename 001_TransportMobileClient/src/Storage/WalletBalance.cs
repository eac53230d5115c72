/*
 * Immutable pair of a server wallet balance and the moment it was last actualized, built by
 * UserDataStorage.
 */
using System;

namespace TransportMobileClient.Storage;

public class WalletBalance
{
    public WalletBalance(decimal value, DateTimeOffset actualizationDate)
    {
        Value = value;
        ActualizationDate = actualizationDate;
    }

    public decimal Value { get; }

    public DateTimeOffset ActualizationDate { get; }
}
