/*
 * Shows one ticket, received as the "Ticket" navigation parameter, on a QR code screen. Initialize
 * stores the ticket, builds a semicolon-separated QR payload from its raw fields, then copies
 * formatted display values into bindable properties whose setters raise change notifications
 * through SetProperty. If any step throws, the exception is logged as fatal and swallowed.
 * Properties assigned before the failure keep their values and the rest stay at their defaults.
 */
using NLog;
using Prism.Commands;
using Prism.Navigation;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;
using Xamarin.Forms;

namespace TransportMobileClient.ViewModels
{
    public class TicketQrCodeVM : ViewModelBase, IInitialize
    {
        #region -------------------------- Private fields ------------------------------

        /// <summary>
        /// Assigned once in Initialize; UpdateQrCode reads it, so it must be set before the payload
        /// is built.
        /// </summary>
        private Ticket _ticket;
        private string _orgName;
        private string _orderNumber;
        private string _serialNumber;
        private System.DateTimeOffset _dateStart;
        private string _routeName;
        private string _vehicleId;
        private decimal _price;
        private string _qrCode;
        private TicketStates _ticketState;
        private bool _isAmountVisible;

        #endregion

        #region ------------------------------ Fields ----------------------------------

        private static readonly ILogger Log = Logs.Get<TicketQrCodeVM>();

        #endregion

        #region ---------------------------- Public API --------------------------------
        
        public TicketQrCodeVM(CommonServices commonServices)
            : base(commonServices) 
        { }

        public void Initialize(INavigationParameters ps)
        {
            try
            {
                // UpdateQrCode reads _ticket, so this assignment has to stay ahead of that call.
                _ticket = ps.GetValue<Ticket>("Ticket");

                UpdateQrCode();

                OrgName = _ticket.OrganizationName;
                // Zero-padded to at least six digits, so order 42 shows as "000042"; a longer
                // number is kept whole, not cut.
                OrderNumber = _ticket.OrderNumber.ToString().PadLeft(6, '0');

                // The display uses the masked serial, while the QR payload built in UpdateQrCode
                // carries the unmasked one.
                SerialNumber = _ticket.GetMaskedSerialNumber();
                // The same local-time conversion is used in the QR payload, so the shown time and
                // the encoded time agree.
                DateStart = _ticket.DateStart.ToLocalTime();
                RouteName = _ticket.RouteName;

                VehicleId = _ticket.VehicleId;
                Price = _ticket.Price;

                // Evaluated against the device clock once, when the screen opens; nothing in this
                // class recomputes it later.
                TicketState = _ticket.GetTicketState(DeviceTime.Now());
                IsAmountVisible = _ticket.IsShort || _ticket.IsPassForBuying;
            }
            catch (System.Exception e)
            {
                // Swallowing the exception lets the screen still appear, possibly with only part
                // of the fields filled.
                Log.Fatal(e, $"Не удалось выполнить инициализацию экрана QR-кода билета");
            }
        }

        #endregion


        #region ------------------------- Private methods ------------------------------

        private void UpdateQrCode()
        {
            var t = _ticket;

            // Field order is a fixed prefix literal, the unpadded order number, the unmasked
            // serial number, the local start time as dd.MM.yyyy HH:mm, the price through
            // Formatted(), the picture colour id and picture id joined by "_", and a fixed
            // trailing literal. For example, order 42 starting 23 April 2019 17:21 local time
            // contributes "42" and "23.04.2019 17:21" to their slots.
            QrCode = $"BQR:01;{t.OrderNumber};{t.SerialNumber};{t.DateStart.ToLocalTime():dd.MM.yyyy HH:mm};" +
                     $"{t.Price.Formatted()};{t.PictureColorId}_{t.PictureId};ABCD";
        }
        
        #endregion


        #region -------------------------------- Props ---------------------------------

        public string OrgName
        {
            get => _orgName;
            private set => SetProperty(ref _orgName, value);
        }

        public string OrderNumber
        {
            get => _orderNumber;
            private set => SetProperty(ref _orderNumber, value);
        }

        public string SerialNumber
        {
            get => _serialNumber;
            private set => SetProperty(ref _serialNumber, value);
        }

        public System.DateTimeOffset DateStart
        {
            get => _dateStart;
            private set => SetProperty(ref _dateStart, value);
        }

        public string RouteName
        {
            get => _routeName;
            private set => SetProperty(ref _routeName, value);
        }

        public string VehicleId
        {
            get => _vehicleId;
            private set => SetProperty(ref _vehicleId, value);
        }

        public decimal Price
        {
            get => _price;
            private set => SetProperty(ref _price, value);
        }


        public string QrCode
        {
            get => _qrCode;
            // Unlike the other properties, this setter is public, so the payload can also be
            // replaced from outside.
            set => SetProperty(ref _qrCode, value);
        }

        public TicketStates TicketState
        {
            get => _ticketState;
            private set => SetProperty(ref _ticketState, value);
        }


        public bool IsAmountVisible
        {
            get => _isAmountVisible;
            private set => SetProperty(ref _isAmountVisible, value);
        }

        #endregion
    }
}
