/*
 * A list row for a group of same-named routes, showing the first route's number and its name
 * without a number prefix.
 */
using System.Collections.Generic;
using System.Linq;
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels
{
    public class RouteRowVM
    {
        /// <summary>
        /// The list must not be empty, because First throws on an empty list; Number 12 with Letter
        /// б gives №12б, and "№12б Center" becomes "Center".
        /// </summary>
        public RouteRowVM(List<Route> sameNameRoutes)
        {
            var first = sameNameRoutes.First();
            var number = $"№{first.Number}{first.Letter}";
            var numberPrefix = $"{number} ";
            SameNameRoutes = sameNameRoutes;
            Number = number;
            Name = first.Name.StartsWith(numberPrefix)
                ? first.Name.Remove(0, numberPrefix.Length)
                : first.Name;
        }

        public List<Route> SameNameRoutes { get; }
        public string Number { get; set; }
        public string Name { get; set; }
    }
}
