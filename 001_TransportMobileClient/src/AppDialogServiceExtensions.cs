/*
 * Adds a dialog helper that logs a missing-tariffs error to the caller's logger and then shows a
 * fixed Russian message: route data is not loaded, and an Internet connection is needed to
 * download it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using NLog;
using TransportMobileClient.Utils;
using TransportMobileClient.ViewModels;

namespace TransportMobileClient
{
    internal static class AppDialogServiceExtensions
    {
        public const string TARIFFS_NOT_LOADED_ERROR = "Данные о маршрутах не загружены. Необходимо соединение с Интернет для автоматической загрузки данных.";

        public static async Task ShowNoTariffsError(this IAppDialogService dialogs, ILogger log)
        {
            log.Error("No tariffs found");
            await dialogs.ShowError(TARIFFS_NOT_LOADED_ERROR);
        }
    }
}
