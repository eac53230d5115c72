/*
 * Connects a local HTTP server to the SQLite repository. Start creates the server and subscribes
 * four of its events to handlers that confirm a ticket, create demo tickets, delete all tickets or
 * replace tariffs with demo data. The handlers are async void, so the server raising an event does
 * not wait for the repository work to finish. Start must run before any of this happens, and
 * StopSafe only reaches a server that Start has created.
 */
using Server.Client.Models.Data;
using System;
using TransportMobileClient.Events;
using TransportMobileClient.Services.Workers.Tariffs;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.Services
{
    class HttpAdministrationService
    {
        private readonly IEvents _events;
        private readonly SqliteRepository _rep;

        /// <summary>
        /// Stays null until Start runs; StopSafe does nothing in that case because of the
        /// null-conditional call.
        /// </summary>
        private SimpleHttpServer _httpServer = null;

        public HttpAdministrationService(IEvents events, SqliteRepository rep)
        {
            _events = events;
            _rep = rep;
        }

        public void Start(string dataDir, string logsDir)
        {
            _httpServer = new SimpleHttpServer(dataDir, logsDir, 1984);
            _httpServer.TicketConfirmed += OnTicketConfirmed;
            _httpServer.DemoTicketsRequired += OnDemoTicketsRequired;
            _httpServer.RemoveAllTicketsRequired += OnRemoveAllTicketsRequired;
            _httpServer.DemoTariffsRequired += OnDemoTariffsRequired;
        }

        public void StopSafe()
        {
            _httpServer?.StopSafe();
        }

        /// <summary>
        /// Finds the ticket by order number, stores the id the server assigned and publishes
        /// TicketConfirmedEvent with the local ticket id. An unknown order number ends the handler
        /// silently with no update and no event.
        /// </summary>
        private async void OnTicketConfirmed(
            SimpleHttpServer.TicketConfirmedEventArgs args)
        {
            var ticket = await _rep.Tickets.ByOrderNumber(args.OrderNumber);
            if (ticket == null)
            {
                return;
            }
            ticket.ServerId = args.ServierId;
            await _rep.Tickets.Update(ticket);
            _events.Publish(new TicketConfirmedEvent(ticket.Id));
        }

        private async void OnDemoTicketsRequired(string phoneNumber)
        {
            await _rep.Tickets.CreateDemoTickets(phoneNumber);
        }

        private async void OnRemoveAllTicketsRequired()
        {
            await _rep.Tickets.DeleteAll();
        }

        /// <summary>
        /// Keeps the currently stored tariffs version and replaces routes, passes and pass-route
        /// links with ones mapped from the base, V2 and V3 collections of the demo data. The token
        /// passed here is never cancelled.
        /// </summary>
        private async void OnDemoTariffsRequired(TransportData demoTariffs)
        {
            var version = await _rep.KeyValues.GetTariffsVersion();
            await _rep.UpdateTariffs(
                new Storage.Tariffs(
                    version,
                    TariffsServerWorkerMapper.MapToStorageRoutes(demoTariffs.Trips, demoTariffs.TripsV2, demoTariffs.TripsV3),
                    TariffsServerWorkerMapper.MapToStoragePasses(demoTariffs.LongTicketTypes, demoTariffs.LongTicketTypesV2, demoTariffs.LongTicketTypesV3),
                    TariffsServerWorkerMapper.MapToStoragePassRouteLinks(demoTariffs.LongTicketBindings, demoTariffs.LongTicketBindingsV2, demoTariffs.LongTicketBindingsV3)), new System.Threading.CancellationToken());
        }
    }
}
