/*
 * Collects vehicle numbers for several routes that share one route number by asking the server
 * once per route, keyed by that route's carrier. The verified phone number and the stored tariffs
 * file version are read once and sent with every request. Each returned number is paired with the
 * route it came from, and the combined list is sorted by number.
 */
using Server.Client;
using Server.Client.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels
{
    public class GetVehicleNumbersInteractor : InteractorBase
    {
        private readonly IUserDataStorage _userData;
        private readonly SqliteRepository _rep;
        private readonly IServerClient _server;

        public GetVehicleNumbersInteractor(IUserDataStorage userData, SqliteRepository rep, IServerClient server)
        {
            _userData = userData;
            _rep = rep;
            _server = server;
        }

        /// <summary>
        /// Результат 1 заявки в разрабку. (Задача 15719)
        /// Если указан 1 маршрут, но маршрутов с подобным номером несколько - отоборажать список государственных
        /// номеров со всех совпавших маршрутов.
        /// </summary>
        public async Task<List<VehicleRowVM>> ForSameNameRoutes(IEnumerable<Route> sameNameRoutes)
        {
            var result = new List<VehicleRowVM>();

            var phoneNumber = await _userData.GetVerifiedPhoneNumber();
            var tariffsFileVer = await _rep.KeyValues.GetTariffsVersion();

            foreach (var route in sameNameRoutes)
            {
                // Requests run one after another. Duplicates are not removed, so two routes of the
                // same carrier each add their own rows.
                var response = await _server.GetVehicleNumbers(new WithCarrierStandardRequest
                {
                    CarrierId = route.CarrierId,
                    PhoneNumber = phoneNumber,
                    TariffsFileVersion = tariffsFileVer,
                    DeviceTime = DateTime.Now,
                });

                var numbers = response.VehicleNumbers;
                // A null list from one carrier is skipped and does not fail the whole load;
                // exceptions from the server call are not caught here.
                if (numbers == null)
                {
                    continue;
                }

                result.AddRange(numbers.Select(x => new VehicleRowVM(x, route)));
            }

            // OrderBy is stable, so rows with equal numbers keep the order of the routes.
            return result.OrderBy(x => x.Number).ToList();
        }
    }
}
