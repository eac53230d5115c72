/*
 * Backs a support screen with two commands: one navigates to the problem-report screen, and the
 * other opens an external link through the injected launcher and then returns to the main screen
 * without the region chooser.
 */
using NLog;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    public partial class SupportVM : ViewModelBase
    {
        private static readonly ILogger Log = Logs.Get<SupportVM>();

        private readonly ILauncher _launcher;

        public SupportVM(CommonServices commonServices, ILauncher launcher)
            : base(commonServices)
        {
            _launcher = launcher;
        }

        /// <summary>
        /// Each read of this property builds a new command object.
        /// </summary>
        public ICommand ShowAboutProblemCmd => new DelegateCommandAsync(ShowAboutProblem);

        private Task ShowAboutProblem() => Navigation.ShowAboutProblem();

        public ICommand OpenTelegramChannelCmd => new DelegateCommandAsync(OpenTelegramChannel);

        private Task OpenTelegramChannel() =>
            Busy.Run(async () =>
            {
                await _launcher.OpenAsync("https://t.me/example_channel");
                // Runs only after OpenAsync completes; if OpenAsync throws, this step is skipped.
                await Navigation.ShowMain(showChooseRegion: false);
            },
                ex => Log.Error(ex, "Ошибка открытия ссылки телеграм-канала"));
    }
}
