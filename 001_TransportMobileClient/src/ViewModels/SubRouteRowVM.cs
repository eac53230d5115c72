/*
 * A list row for one sub-route, with a formatted number and a shortened name.
 */
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels
{
    public class SubRouteRowVM
    {
        public Route Source { get; }

        public SubRouteRowVM(Route subRoute)
        {
            // Splits at the first space only, so "№5 Central Market" gives "Central Market".
            var split = subRoute.Name.Split(new[] { ' ' }, 2);
            Source = subRoute;
            Number = $"№{subRoute.Number}{subRoute.Letter}";
            Name = split.Length > 1 ? split[1] : split[0];
        }
        public string Number { get; set; }
        public string Name { get; set; }
    }
}
