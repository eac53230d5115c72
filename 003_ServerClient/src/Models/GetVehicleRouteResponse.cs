/*
 * Holds a route lookup result, a route file id and the RouteDetermined flag; both are written even
 * at their defaults, so false and zero are sent explicitly instead of being dropped.
 */
using System.Runtime.Serialization;

namespace Server.Client.Models
{
    [DataContract]
    public record GetVehicleRouteResponse : ServerResponse
    {
        private int routeFileId;

        private bool routeDetermined;

        [DataMember]
        public int RouteFileId
        {
            get { return this.routeFileId; }

            set { this.routeFileId = value; }
        }

        [DataMember]
        public bool RouteDetermined
        {
            get { return this.routeDetermined; }

            set { this.routeDetermined = value; }
        }
    }
}
