/*
 * View model for a main-screen card that summarizes the user's most recent ticket. Update fetches
 * the latest tickets for a phone number from the SQLite repository and derives the card's
 * visibility, amount, date, pass flag, processing state and ticket-count text. The two commands
 * then navigate, depending on the state that Update left, either to the paid ticket, to the ticket
 * still being issued, or to the ticket list. Both commands run through Busy, which SetParentBusyVM
 * can replace with the parent's busy view model.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;
using Xamarin.Essentials;

namespace TransportMobileClient.ViewModels.Main
{
    public class MainLastTicketVM : ViewModelBase
    {
        private static readonly NLog.ILogger Log = Utils.Logs.Get<MainLastTicketVM>();

        private readonly SqliteRepository _rep;
        private readonly IUserDataStorage _userData;

        /// <summary>
        /// The UiTicket from the lookup. It alone decides visibility, amount, date and the pass
        /// flag.
        /// </summary>
        public Storage.Ticket LastPaymentTicket { get; private set; }

        /// <summary>
        /// The Ticket from the lookup. It decides the processing state and its wording.
        /// </summary>
        public Storage.Ticket LastTicket { get; private set; }

        public event Action IsVisibleChanged;
        private bool _isVisible;

        public bool IsVisible
        {
            get => _isVisible;
            private set
            {
                SetProperty(ref _isVisible, value);
                // Raised after every assignment, even when SetProperty sees no change, so
                // listeners hear about each Update call.
                IsVisibleChanged?.Invoke();
            }
        }

        private decimal _amount;
        public decimal Amount
        {
            get => _amount;
            private set => SetProperty(ref _amount, value);
        }

        private DateTimeOffset _date;
        public DateTimeOffset Date
        {
            get => _date;
            private set => SetProperty(ref _date, value);
        }

        private bool _isPass;
        public bool IsPass
        {
            get => _isPass;
            private set => SetProperty(ref _isPass, value);
        }

        private bool _isProcessing;
        public bool IsProcessing
        {
            get => _isProcessing;
            private set => SetProperty(ref _isProcessing, value);
        }

        private string _processingText;
        public string ProcessingText
        {
            get => _processingText;
            private set => SetProperty(ref _processingText, value);
        }

        private string _recentTicketCountText;
        public string RecentTicketCountText
        {
            get => _recentTicketCountText;
            private set => SetProperty(ref _recentTicketCountText, value);
        }

        /// <summary>
        /// Each read of this property builds a new command instance.
        /// </summary>
        public ICommand ShowTicketCmd => new DelegateCommandAsync(ShowTicket);

        public ICommand ShowProcessingLastTicketCmd => new DelegateCommandAsync(ShowProcessingLastTicket);


        public MainLastTicketVM(
            CommonServices commonServices, 
            SqliteRepository rep,
            IUserDataStorage userData) : base(commonServices)
        {
            _rep = rep;
            _userData = userData;
        }

        /// <summary>
        /// чтобы иметь возможность отобразить окошко, когда оформляется/проверяется последний билет
        /// </summary>
        public void SetParentBusyVM(BusyVM busy)
        {
            // необходимо повесить на дочернее вью, чтобы окошко занятости показалось, когда ниже расположенные кнопки 
            // двигаются вверх
            Busy = busy;
        }

        private Task ShowTicket()
        {
            return Busy.Run(async () =>
            {
                // Does nothing when the last Update found no paid ticket.
                if (LastPaymentTicket == null)
                    return;
                await Navigation.ShowTicket(LastPaymentTicket, TicketVmActionOnConfirmation.None);
            }, ex =>
            {
                // The error handler only logs. Nothing is shown to the user from here.
                Log.Error(ex, "Ошибка открытия экрана последнего билета");
            });
        }

        private Task ShowProcessingLastTicket()
        {
            return Busy.Run(async() =>
            {
                // Uses the IsProcessing value from the most recent Update, so calling this before
                // any Update takes the list branch.
                if (IsProcessing)
                {
                    // здесь показываем последний билет (и он не попадёт в историю, т.к. он оформляется и проверка идёт локально)
                    await Navigation.ShowTicket(LastTicket, TicketVmActionOnConfirmation.None);
                }
                else
                {
                    // здесь показываем список билетов (чтобы открылся последний купленный билет. независимо от того сканировался ли он 
                    // в этой сессии, сканировался ли он этим телефоном, или этот билет не покупали в кз)
                    var phoneNumber = await _userData.GetVerifiedPhoneNumber();
                    // The phone number comes from verified user storage, not from the argument
                    // last passed to Update.
                    await Navigation.ShowTicketsListNotTop(phoneNumber);
                }
            }, ex => 
            { 
                Log.Error(ex, "Ошибка открытия экрана оформляемого билета/проездного"); 
            });
        }

        public async Task Update(string phoneNumber)
        {
            // Passes a cutoff one hour before now along with the phone number. A null result is
            // tolerated below.
            var lastTickets = await _rep.Tickets.GetLastTicketForUI(phoneNumber, DateTimeOffset.Now.AddHours(-1));
            // If the lookup returns null, both tickets become null and the card is hidden.
            LastPaymentTicket = lastTickets?.UiTicket;
            LastTicket = lastTickets?.Ticket;

            IsProcessing = LastTicket?.IsProcessing ?? false;
            // Set even when nothing is processing. The pass wording is chosen only when LastTicket
            // is flagged as a pass being bought.
            ProcessingText = (LastTicket?.IsPassForBuying ?? false) ? "проездной оформляется" : "билет оформляется";
            Amount = LastPaymentTicket?.Price ?? 0.0m;
            // Without a paid ticket, Amount falls back to 0 and Date to the current time. These
            // values are not shown, because the card is hidden.
            Date = LastPaymentTicket?.DateStart.ToLocalTime() ?? DateTimeOffset.Now;
            
            // Setting this raises IsVisibleChanged.
            IsVisible = LastPaymentTicket != null;
            IsPass = LastPaymentTicket?.IsLong ?? false;
            // When visible, the text is the count followed by the word form that PluralForm picks
            // for that count, for example "5 " plus the chosen plural. Otherwise it is the fixed
            // no-tickets text.
            RecentTicketCountText = 
                IsVisible && lastTickets != null ? 
                    $"{lastTickets.TicketsCount} {PluralForm.Generate(lastTickets.TicketsCount, "билет", "билета", "билетов")}" : 
                    "Нет билетов";
        }
    }
}
