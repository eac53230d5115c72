/*
 * Pairs a ticket with the action to take once it is confirmed.
 */
using Server.Client;
using System;
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels
{
    record TicketVmData(Ticket Ticket, TicketVmActionOnConfirmation Action);
}
