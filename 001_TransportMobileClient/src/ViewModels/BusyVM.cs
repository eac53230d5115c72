/*
 * Tracks a busy state with a message: Show sets Text and raises both Yes and IsShown, Hide clears
 * them, and the Run extension marks the state busy around an async action without showing it.
 */
using Prism.Mvvm;
using System;
using System.Threading.Tasks;

namespace TransportMobileClient.ViewModels
{
    public class BusyVM : BindableBase, IBusyVM
    {
        public bool Yes
        {
            get => _yes;
            set => SetProperty(ref _yes, value);
        }

        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        public bool IsShown
        {
            get => _isShown;
            private set => SetProperty(ref _isShown, value);
        }

        public Task Show(string text)
        {
            Text = text;
            Yes = true;
            IsShown = true;
            return Task.CompletedTask;
        }

        public Task Hide()
        {
            // Hide does nothing unless busy, and it leaves Text as it was.
            if (Yes)
            {
                Yes = false;
                IsShown = false;
            }

            return Task.CompletedTask;
        }

        bool _yes;
        string _text;
        bool _isShown;
    }

    static class BusyExtensions
    {
        public static async Task Run(this IBusyVM busy, Func<Task> action,
            Action<Exception> exceptionHandler)
        {
            // An action started while already busy is dropped, not queued.
            if (busy.Yes)
            {
                return;
            }

            try
            {
                busy.Yes = true;
                await action();
            }
            catch (Exception ex)
            {
                exceptionHandler(ex);
            }
            finally
            {
                // Yes is reset even when the action throws; exceptions go to exceptionHandler
                // instead of the caller.
                busy.Yes = false;
            }
        }
    }
}
