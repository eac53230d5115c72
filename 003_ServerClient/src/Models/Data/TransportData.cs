/*
 * Record bundling trips, long ticket types and their route bindings, held in three parallel sets:
 * unsuffixed, V2 and V3.
 */
namespace Server.Client.Models.Data
{
    public record TransportData
    {
        public Trip[] Trips { get; set; }
        public LongTicketType[] LongTicketTypes { get; set; }
        public LongTicketTypeToRouteBinding[] LongTicketBindings { get; set; }
        /// <summary>
        /// The V2 and V3 sets repeat the same three element types.
        /// </summary>
        public Trip[] TripsV2 { get; set; }
        public LongTicketType[] LongTicketTypesV2 { get; set; }
        public LongTicketTypeToRouteBinding[] LongTicketBindingsV2 { get; set; }

        public Trip[] TripsV3 { get; set; }
        public LongTicketType[] LongTicketTypesV3 { get; set; }
        public LongTicketTypeToRouteBinding[] LongTicketBindingsV3 { get; set; }
    }
}
