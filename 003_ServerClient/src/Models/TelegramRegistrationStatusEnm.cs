/*
 * Telegram registration states 0 to 3, so the default value is New.
 */
namespace Server.Client.Models
{
    public enum TelegramRegistrationStatusEnm
    {
        New = 0,
        Confirmed = 1,
        Expired = 2,
        DifferentPhone = 3
    }
}
