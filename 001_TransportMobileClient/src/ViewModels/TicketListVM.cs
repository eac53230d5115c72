/*
 * Loads a phone number's tickets grouped by date when the page initializes. It shows a status text
 * while loading, for an empty result or on failure. Rows are updated in place on confirmation and
 * cancellation events until Destroy removes those subscriptions. Selecting a row opens its ticket
 * screen and clears the selection right away.
 */
using NLog;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using TransportMobileClient.Events;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    public class TicketListVM : ViewModelBase, IInitialize, IDestructible
    {
        private static readonly ILogger Log = Logs.Get<TicketListVM>();

        private readonly IGroupTicketsByDateInteractor _groupTicketsByDateInteractor;
        private readonly SubscriptionList _subscriptions;

        private bool _isInfoVisible;
        private string _info;
        private List<TicketGroup> _ticketGroups = new List<TicketGroup>();
        private TicketRow? _selectedTicket;

        public TicketListVM(CommonServices commonServices, IGroupTicketsByDateInteractor groupTicketsByDateInteractor)
            : base(commonServices)
        {
            _groupTicketsByDateInteractor = groupTicketsByDateInteractor;
            // Subscribed before Initialize loads anything, so an early event scans the empty
            // initial list and changes nothing.
            _subscriptions =
                SubscriptionList.New(
                    Events.SubscribeUI<TicketConfirmedEvent>(OnTicketConfirmed),
                    Events.SubscribeUI<TicketCancelledEvent>(OnTicketCancelled));
        }

        public void Destroy() => _subscriptions.RemoveAll();

        public async void Initialize(INavigationParameters ps)
        {
            try
            {
                Info = "Загрузка билетов.\n\nПожалуйста, подождите...";
                IsInfoVisible = true;

                var phone = ps.GetValue<string>("Phone");
                // If this throws, the catch replaces the text but IsInfoVisible stays true, so the
                // view shows the error message.
                TicketGroups = await _groupTicketsByDateInteractor.Run(phone);

                if (TicketGroups.Count == 0)
                {
                    Info = "Оплаченных билетов нет";
                }

                // Shown only when no groups came back, which keeps the empty-result text;
                // otherwise the loading text is hidden.
                IsInfoVisible = TicketGroups.Count == 0;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка загрузки списка билетов");
                Info = "Не удалось загрузить список билетов";
            }
        }

        private void OnTicketConfirmed(TicketConfirmedEvent ev)
        {
            try
            {
                // Every matching row in every group is updated, duplicates included; the list is
                // not replaced, so only the rows' own notifications reach the view.
                foreach (var group in TicketGroups)
                {
                    foreach (var row in group)
                    {
                        if (row.Source.Id == ev.TicketId)
                        {
                            row.UpdateStateToConfirmed();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка обработки события подтверждения билета");
            }
        }

        private void OnTicketCancelled(TicketCancelledEvent ev)
        {
            try
            {
                foreach (var group in TicketGroups)
                {
                    foreach (var row in group)
                    {
                        // Same scan as for confirmation, marking matching rows cancelled.
                        if (row.Source.Id == ev.TicketId)
                        {
                            row.UpdateStateToCancelled();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка обработки события отмены билета");
            }
        }

        public bool IsInfoVisible
        {
            get => _isInfoVisible;
            private set => SetProperty(ref _isInfoVisible, value);
        }

        public string Info
        {
            get => _info;
            private set => SetProperty(ref _info, value);
        }

        public List<TicketGroup> TicketGroups
        {
            get => _ticketGroups;
            private set => SetProperty(ref _ticketGroups, value);
        }

        public TicketRow? SelectedTicket
        {
            get => _selectedTicket;
            set
            {
                // Stores and announces the picked row. The recursive assignment of null below then
                // stores and announces null and returns early, so the view ends with nothing
                // selected before the ticket opens.
                SetProperty(ref _selectedTicket, value);

                if (_selectedTicket == null)
                {
                    return;
                }

                SelectedTicket = null;

                // value still holds the picked row even though the field is now null.
                ShowTicket(value!);
            }
        }

        /// <summary>
        /// async void, so the setter does not wait for navigation; the second argument logs a
        /// failed screen opening.
        /// </summary>
        private async void ShowTicket(TicketRow ticket)
        {
            await Busy.Run(
                () => Navigation.ShowTicket(ticket.Source, TicketVmActionOnConfirmation.None),
                ex => Log.Error(ex, "Не удалось открыть экран билета"));
        }
    }
}
