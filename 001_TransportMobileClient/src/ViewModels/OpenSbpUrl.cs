/*
 * Opens a payment link, preferring a variant of it that the bank qualifier may return. The
 * qualifier's result is tried first and logged only when it differs from the input. If opening it
 * throws, the error is logged and the original url is opened instead.
 */
using System;
using System.Threading.Tasks;
using NLog;
using TransportMobileClient.Domain;
using TransportMobileClient.Utils;

namespace TransportMobileClient.ViewModels
{
    public class OpenSbpUrl
    {
        private static readonly ILogger Log = Logs.Get<OpenSbpUrl>();
        private readonly ILauncher _launcher;
        private readonly SbpUrlBankQualifier _sbpUrlBankQualifier;

        public OpenSbpUrl(ILauncher launcher, SbpUrlBankQualifier sbpUrlBankQualifier)
        {
            _launcher = launcher;
            _sbpUrlBankQualifier = sbpUrlBankQualifier;
        }

        public async Task Invoke(string url)
        {
            var sbpUrl = await _sbpUrlBankQualifier.Invoke(url);
            if (sbpUrl != url)
            {
                Log.Debug($"Прямая ссылка для открытия сразу в приложении банка: {sbpUrl}");
            }

            try
            {
                await _launcher.OpenAsync(sbpUrl);
                Log.Debug("Прямая ссылка успешно открыта");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Не удалось открыть прямую ссылку, поэтому открываем универсальную");
                // This fallback call is outside any try, so if the original url also fails to
                // open, the exception reaches the caller of Invoke.
                await _launcher.OpenAsync(url);
            }
        }
    }
}
