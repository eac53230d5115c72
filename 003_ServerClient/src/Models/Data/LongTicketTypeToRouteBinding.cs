/*
 * Plain class that links one long ticket type to one route and one route file by their integer
 * ids.
 */
using System;

namespace Server.Client.Models.Data;

public class LongTicketTypeToRouteBinding
{
    public int Id { get; set; }

    public DateTimeOffset DateAdded { get; set; }

    public int LongTicketTypeId { get; set; }

    public int RouteId { get; set; }

    public int RouteFileId { get; set; }
}
