/*
 * Immutable, value-compared row for the active-pass lists, holding the stored pass and the values
 * shown for it.
 */
using System;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    public record ActivePassRow(
        ActivePass Source,
        string     Description,
        DateTimeOffset Date,
        string     Region,
        string     Routes,
        int?       RemaingTravelCount,
        string     Name,
        decimal    Price,
        string     RegionName,
        int        TravelCount,
        bool       IsByDate,
        bool       IsDelayedActivation,
        string     ExtendedDescription,
        DateTimeOffset BeginDateTime,
        DateTimeOffset? EndDateTime)
    {
        public bool IsActivated => IsDelayedActivation && EndDateTime != null;
        /// <summary>
        /// For a delayed-activation pass, a null EndDateTime means it is not yet activated:
        /// IsActivated is false and a non-empty ExtendedDescription is shown. Once EndDateTime is
        /// set, IsActivated becomes true and the description is hidden.
        /// </summary>
        public bool IsExtendedDescriptionVisible => IsDelayedActivation && EndDateTime == null && ExtendedDescription.IsNotNullNorEmpty();
    }
}
