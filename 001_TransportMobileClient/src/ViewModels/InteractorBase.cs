/*
 * Base for interactors that share one busy indicator. SetBusyVM must be called before any
 * protected busy helper is used, because every helper forwards to that IBusyVM and would hit a
 * null reference without it.
 */
using System;
using System.Threading.Tasks;

namespace TransportMobileClient.ViewModels
{
    public class InteractorBase : IInteractorBase
    {
        private IBusyVM _busy;

        public void SetBusyVM(IBusyVM busy)
        {
            this._busy = busy;
        }

        protected bool IsBusy
        {
            get => _busy.Yes;
            set => _busy.Yes = value;
        }

        protected Task ShowBusy(string text)
        {
            return _busy.Show(text);
        }

        protected Task HideBusy()
        {
            return _busy.Hide();
        }

        protected Task RunBusy(Func<Task> action, Action<Exception> exceptionHandler)
        {
            return _busy.Run(action, exceptionHandler);
        }
    }
}
