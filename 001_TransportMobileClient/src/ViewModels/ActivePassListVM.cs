/*
 * Shows the user's active passes, keeps the list current through event subscriptions, and opens a
 * ticket screen for a tapped pass. Initialize shows a loading message and calls Update. The
 * ActivePassesUpdated and TicketConfirmedEvent handlers call the same Update, and ticket
 * confirmation also publishes ForceActivePassesUpdate. Update loads rows through the interactor
 * and shows an info message when there are none. The subscriptions created in the constructor are
 * released in Destroy, which must run so the handlers stop firing on a discarded view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using JetBrains.Annotations;
using NLog;
using Prism.Commands;
using Prism.Navigation;
using TransportMobileClient.Events;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    public class ActivePassListVM : ViewModelBase, IInitialize, IDestructible
    {
        private readonly ILoadActivePassesInteractor _loadActivePassesInteractor;
        private readonly SqliteRepository        _rep;
        private readonly SubscriptionList        _subscriptions;
        private          bool                    _isInfoVisible;
        private          string?                 _info;
        private          List<ActivePassRow>     _activePasses = new List<ActivePassRow>();
        private          ActivePassRow?          _selectedActivePass;

        public ActivePassListVM(CommonServices              commonServices,
                                ILoadActivePassesInteractor loadActivePassesInteractor,
                                SqliteRepository            rep)
            : base(commonServices)
        {
            _loadActivePassesInteractor = loadActivePassesInteractor;
            _rep                        = rep;
            _subscriptions = SubscriptionList.New(new IDisposable[]
            {
                Events.SubscribeUI<TicketConfirmedEvent>(OnTicketConfirmed),
                Events.SubscribeUI<ActivePassesUpdated>(OnActivePassesUpdated)
            });
        }

        public void Destroy()
        {
            _subscriptions.RemoveAll();
        }

        /// <summary>
        /// Declared async void because the navigation interface returns void. Exceptions are caught
        /// here because they cannot reach a caller.
        /// </summary>
        public async void Initialize(INavigationParameters ps)
        {
            try
            {
                Info          = "Загрузка действующих проездных.\n\nПожалуйста, подождите...";
                IsInfoVisible = true;

                await Update();
            }
            catch (Exception ex)
            {
                // IsInfoVisible is still true from before the failed load, so the error text
                // replaces the loading text on screen.
                Log.Error(ex, "Ошибка загрузки действующих проездных");
                Info = "Ошибка загрузки действующих проездных";
            }
        }

        private async void OnActivePassesUpdated(ActivePassesUpdated ev)
        {
            try
            {
                await Update();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Ошибка обработки события обновления действующих проездных");
            }
        }

        private async void OnTicketConfirmed(TicketConfirmedEvent ev)
        {
            try
            {
                await Update();
                Events.Publish<ForceActivePassesUpdate>();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Ошибка обработки события подтверждения билета: {ev.TicketId}");
            }
        }

        private async Task Update()
        {
            var passes = await _loadActivePassesInteractor.Run();

            // Rows are records, so SequenceEqual compares them by value. The list property is
            // replaced only when the loaded contents differ, which avoids a change notification
            // for an identical reload.
            if(!passes.SequenceEqual(ActivePasses))
            {
                ActivePasses = passes;
            }

            // Info is rewritten only when the list is empty. When rows are present, the previous
            // text stays in place but is hidden by IsInfoVisible below.
            if(ActivePasses.Count == 0)
            {
                Info = "Нет действующих проездных";
            }

            IsInfoVisible = ActivePasses.Count == 0;
        }

        [UsedImplicitly]
        public bool IsInfoVisible
        {
            get => _isInfoVisible;
            private set => SetProperty(ref _isInfoVisible, value);
        }

        [UsedImplicitly]
        public string? Info
        {
            get => _info;
            private set => SetProperty(ref _info, value);
        }

        [UsedImplicitly]
        public List<ActivePassRow> ActivePasses
        {
            get => _activePasses;
            private set => SetProperty(ref _activePasses, value);
        }

        [UsedImplicitly]
        public ActivePassRow? SelectedActivePass
        {
            get => _selectedActivePass;
            set
            {
                SetProperty(ref _selectedActivePass, value);

                // Clearing the selection re-enters this setter with null, which stops at this
                // check. The row captured in value is then shown, so tapping the same row again
                // counts as a new selection.
                if (SelectedActivePass == null) return;

                SelectedActivePass = null;
                ShowActivePass(value!);
            }
        }

        private async void ShowActivePass(ActivePassRow passRow)
        {
            // Busy.Run wraps the lookup and the navigation; any failure is passed to the handler
            // and only logged.
            await Busy.Run(async () =>
            {
                var pass = passRow.Source;
                var orgName = await _rep.Passes.GetOrgNameForBuyingPassWithoutSelectedRoute(pass.LongTicketTypeId);
                var ticket = NewTicket(orgName, pass);

                await Navigation.ShowTicket(ticket, TicketVmActionOnConfirmation.None);
            },
            ex =>
            {
                Log.Error(ex, "Не удалось показать экран для выбранного активного проездного");
            });
        }

        /// <summary>
        /// Builds an already confirmed Ticket from a stored pass. The start date comes from
        /// LastStatusDateTime and the server id is the pass Id as text.
        /// </summary>
        private static Ticket NewTicket(string orgName, ActivePass pass)
        {
            return new Ticket
            {
                OrganizationName = orgName,
                PassId           = pass.LongTicketTypeId,
                Price            = pass.PurchasePrice,
                SerialNumber     = pass.Serial,
                OrderNumber      = pass.Number,
                DateStart        = pass.LastStatusDateTime,
                CheckUrl         = pass.CheckURL,
                ServerId         = pass.Id.ToString(),
                State            = TicketState.Confirmed
            };
        }

        [UsedImplicitly]
        public ICommand ShowPassesForBuyingCmd => new DelegateCommandAsync(ShowPassesForBuying);

        private async Task ShowPassesForBuying()
        {
            // The buying screen opens only when tariffs are loaded; otherwise an error dialog is
            // shown instead.
            if(await _rep.KeyValues.AreTariffsLoaded())
            {
                await Busy.Run(() => Navigation.ShowPassesForBuying(false),
                ex =>
                {
                    Log.Error(ex, "Не удалось открыть экран списка проездных для покупки");
                });
            }
            else
            {
                await Dialogs.ShowNoTariffsError(Log);
            }
        }



        private static readonly NLog.ILogger Log = Logs.Get<ActivePassListVM>();
    }
}
