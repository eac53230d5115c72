/*
 * Mutable record describing a long-term ticket type that belongs to one organization. It carries a
 * price, optional limits by trip count and by day count, a priority, and optional
 * delayed-activation settings. Being a record, two instances with equal property values compare as
 * equal.
 */
using System;

namespace Server.Client.Models.Data;

public record LongTicketType
{
    public int Id { get; set; }

    public DateTimeOffset DateAdded { get; set; }

    public int OrganizationId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public string ExtendedDescription { get; set; }

    public int Price { get; set; }

    /// <summary>
    /// IsByCount and IsByDate are independent flags, each paired with its own limit field
    /// (TravelCount, DayCount); nothing here stops both or neither from being set.
    /// </summary>
    public bool IsByCount { get; set; }

    public int TravelCount { get; set; }

    public bool IsByDate { get; set; }

    public int DayCount { get; set; }

    public int Priority { get; set; }

    public int? PropertiesAlgorithm { get; set; }

    public bool IsDelayedActivation { get; set; }

    public int? MinutesAfterActivation { get; set; }

    public string MinDevVer { get; set; }

    public bool PayBySbp { get; set; }

    public bool SubTripRequire { get; set; }
}
