/*
 * Demo screen filled with fixed sample ticket data. It lets the user step through the available
 * ticket symbol names and colour names, one per command. Each of the two cursors starts at -1 and
 * loads its name list on first use. On each step it advances and wraps to 0, publishes the chosen
 * name, and asks TicketVM for the matching symbol text and bold flag, or colour. Initialize
 * advances both cursors once, so the first display shows the first entry of each list. The two
 * commands then move the cursors independently.
 */
using NLog;
using Prism.Commands;
using Prism.Navigation;
using System.Windows.Input;
using TransportMobileClient.Storage;
using TransportMobileClient.Utils;
using Xamarin.Forms;

namespace TransportMobileClient.ViewModels
{
    public class TicketSymbolDemoVM : ViewModelBase, IInitialize
    {
        #region -------------------------- Private fields ------------------------------

        /// <summary>
        /// Filled lazily by the first GetDynamicCodeSymbol or GetDynamicCodeColor call and kept for
        /// all later steps.
        /// </summary>
        private string[] _symbolNames;
        private string[] _symbolColorNames;
        
        /// <summary>
        /// Starting at -1 means the first increment selects index 0.
        /// </summary>
        private int _currentSymbolName = -1;
        private int _currentSymbolColor = -1;

        private bool _isTicketProcessing;
        private bool _isDynamicCodeVisible;

        private string _orgName;
        private string _orderNumber;
        private string _serialNumber;
        private System.DateTimeOffset _dateStart;
        private string _routeName;
        private string _startBusStop;
        private string _endBusStop;
        private string _vehicleId;
        private decimal _price;
        private bool _isDynamicCodeBold;
        private string _dynamicCode;

        private string _dynamicCodeName;
        private string _dynamicColorName;
        private Color _dynamicCodeColor;

        #endregion

        #region ---------------------------- Public API --------------------------------

        public TicketSymbolDemoVM(CommonServices commonServices)
            : base(commonServices)
        { }

        public void Initialize(INavigationParameters ps)
        {
            OrgName = "МУП \"Городские маршруты\"";
            OrderNumber = "0000006";
            SerialNumber = "9266970000-25";
            // Built with a fixed +3 hour offset and then converted to the device zone, so the hour
            // shown depends on the device's time zone.
            DateStart = new System.DateTimeOffset(2019, 4, 23, 17, 21, 0, System.TimeSpan.FromHours(3))
                .ToLocalTime();
            RouteName = "№36 Ж/д вокзал - Гипермаркет Аршан"; 
            StartBusStop = null;
            EndBusStop = null;
            VehicleId = "А777АА777";
            Price = 19.00m;
            IsTicketProcessing = false;
            IsDynamicCodeVisible = true;

            (DynamicCode, IsDynamicCodeBold) = GetDynamicCodeSymbol();
            DynamicCodeColor = GetDynamicCodeColor();
        }

        /// <summary>
        /// Cycles through the symbol names. With three names, successive calls pick indices 0, 1,
        /// 2, 0, and so on. With an empty list the index resets to 0 and the array access throws.
        /// </summary>
        private (string, bool) GetDynamicCodeSymbol()
        {
            if (_symbolNames == null)
            {
                _symbolNames = TicketSymbolNameToRepresentationMap.GetAllNames();
            }

            _currentSymbolName++;
            if (_currentSymbolName >= _symbolNames.Length)
            {
                _currentSymbolName = 0;
            }

            // The name is published before the lookup, so the view can show which name produced
            // the current symbol.
            DynamicCodeName = _symbolNames[_currentSymbolName];
            return TicketVM.GetDynamicCodeSymbol(DynamicCodeName);
        }

        /// <summary>
        /// Uses the same wrap-around scheme as the symbol cursor but with its own index. Symbols
        /// and colours therefore advance separately, and any combination can be reached.
        /// </summary>
        private Color GetDynamicCodeColor()
        {
            if (_symbolColorNames == null)
            {
                _symbolColorNames = TicketSymbolNameToColorMap.GetAllNames();
            }

            _currentSymbolColor++;
            if (_currentSymbolColor >= _symbolColorNames.Length)
            {
                _currentSymbolColor = 0;
            }

            DynamicColorName = _symbolColorNames[_currentSymbolColor];
            return TicketVM.GetDynamicCodeColor(DynamicColorName);
        }

        #endregion

        #region -------------------------------- Props ---------------------------------

        public bool IsTicketProcessing
        {
            get => _isTicketProcessing;
            private set => SetProperty(ref _isTicketProcessing, value);
        }

        public bool IsDynamicCodeVisible
        {
            get => _isDynamicCodeVisible;
            private set => SetProperty(ref _isDynamicCodeVisible, value);
        }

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

        public string StartBusStop
        {
            get => _startBusStop;
            private set => SetProperty(ref _startBusStop, value);
        }

        public string EndBusStop
        {
            get => _endBusStop;
            private set => SetProperty(ref _endBusStop, value);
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

        public bool IsDynamicCodeBold
        {
            get => _isDynamicCodeBold;
            private set => SetProperty(ref _isDynamicCodeBold, value);
        }

        public string DynamicCode
        {
            get => _dynamicCode;
            private set => SetProperty(ref _dynamicCode, value);
        }

        public string DynamicCodeName
        {
            get => _dynamicCodeName;
            private set => SetProperty(ref _dynamicCodeName, value);
        }

        public string DynamicColorName
        {
            get => _dynamicColorName;
            private set => SetProperty(ref _dynamicColorName, value);
        }

        public Color DynamicCodeColor
        {
            get => _dynamicCodeColor;
            private set => SetProperty(ref _dynamicCodeColor, value);
        }

        /// <summary>
        /// Each read of the property creates a new DelegateCommand with no CanExecute check, so the
        /// command is always enabled.
        /// </summary>
        public ICommand UpdateSymbolCodeCmd => new DelegateCommand(UpdateSymbolCode);

        /// <summary>
        /// Advances only the symbol cursor; the current colour is left unchanged.
        /// </summary>
        private void UpdateSymbolCode()
        {
            (DynamicCode, IsDynamicCodeBold) = GetDynamicCodeSymbol();
        }

        public ICommand UpdateSymbolColorCmd => new DelegateCommand(UpdateSymbolColor);
        /// <summary>
        /// Advances only the colour cursor; the current symbol and its bold flag stay as they are.
        /// </summary>
        private void UpdateSymbolColor()
        {
            DynamicCodeColor = GetDynamicCodeColor();
        }

        #endregion
    }
}
