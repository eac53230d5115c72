/*
 * Describes a sub-trip with an optional price, optional start and finish times, a route number
 * split into numeric and letter parts, and optional zone tariffs, plus two sets of int constants.
 */
using System;

namespace Server.Client.Models.Data;

public class SubTrip
{
    public int Id { get; set; }

    public string Name { get; set; }

    public int? Price { get; set; }

    public DateTimeOffset? DateStart { get; set; }

    public DateTimeOffset? DateFinish { get; set; }

    public int RouteNumberNumericPart { get; set; }

    public string RouteNumberLetterPart { get; set; }

    public ServerZoneTariffs? Zones { get; set; }
}

public static class RouteCategories
{
    /// <summary>
    /// Circle has no initializer, so it holds the int default 0, against ToBack's 1.
    /// </summary>
    public static readonly int Circle;

    public static readonly int ToBack = 1;
}

public static class RouteTypes
{
    /// <summary>
    /// Const likewise defaults to 0, and Zone is 1.
    /// </summary>
    public static readonly int Const;

    public static readonly int Zone = 1;
}
