/*
 * A Prism dialog view that puts a header and message from the dialog parameters into its labels
 * and shows either an error or an info header box. Its close button raises RequestClose with no
 * parameters.
 */
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoDialog : Frame, IDialogAware
    {
        public InfoDialog()
        {
            InitializeComponent();
            // Passing null means the dialog closes without handing any result back to the caller.
            CloseButton.Command = new DelegateCommand(() => this.RequestClose(null));
        }

        /// <summary>
        /// Starting with an empty handler lets RequestClose be invoked before anything subscribes.
        /// </summary>
        public event Action<IDialogParameters> RequestClose = c => { };

        public bool CanCloseDialog()
        {
            // Closing is never refused.
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // If the key is missing, message stays null and the label is cleared.
            parameters.TryGetValue("Message", out string message);
            Message.Text = message;

            parameters.TryGetValue("Header", out string header);
            Header.Text = header;

            // The error box shows only when IsErrorMessage is present as a bool and true; a
            // missing or false value shows the info box.
            if(parameters.TryGetValue("IsErrorMessage", out bool isErrorMessage) && isErrorMessage)
            {
                this.ErrorHeaderBox.IsVisible = true;
                this.InfoHeaderBox.IsVisible = false;
            }
            else
            {
                this.ErrorHeaderBox.IsVisible = false;
                this.InfoHeaderBox.IsVisible = true;
            }
        }
    }
}
