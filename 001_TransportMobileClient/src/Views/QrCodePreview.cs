/*
 * A Xamarin.Forms view that carries three bindable properties: a command to run when a QR code is
 * scanned, plus top and bottom text. OnBarcodeScanned forwards each scan parameter to whatever
 * command is bound, skipping the call when no command is bound or its CanExecute returns false.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace TransportMobileClient.Views
{
    public class QrCodePreview : View
    {
        public ICommand QrCodeScannedCommand
        {
            get => (ICommand)GetValue(QrCodeScannedCommandProperty);
            set => SetValue(QrCodeScannedCommandProperty, value);
        }
        /// <summary>
        /// Each read builds a new Command, which looks up QrCodeScannedCommand only when it runs,
        /// so a command bound later is still used.
        /// </summary>
        public Command OnBarcodeScanned => new Command(p => Execute(QrCodeScannedCommand, p));

        private static void Execute(ICommand command, object parameter)
        {
            if (command is null)
                return;

            if (command.CanExecute(parameter))
                command.Execute(parameter);
        }

        public string TopText
        {
            get => (string)GetValue(TopTextProperty);
            set => SetValue(TopTextProperty, value);
        }
        public string BottomText
        {
            get => (string)GetValue(BottomTextProperty);
            set => SetValue(BottomTextProperty, value);
        }

        /// <summary>
        /// The default is null, so scans do nothing until a command is bound.
        /// </summary>
        public static readonly BindableProperty QrCodeScannedCommandProperty = BindableProperty.Create(nameof(QrCodeScannedCommand), typeof(ICommand), typeof(QrCodePreview), default(ICommand));
        public static readonly BindableProperty TopTextProperty = BindableProperty.Create(nameof(TopText), typeof(string), typeof(QrCodePreview), default(string));
        public static readonly BindableProperty BottomTextProperty = BindableProperty.Create(nameof(BottomText), typeof(string), typeof(QrCodePreview), default(string));
    }
}
