/*
 * Telegram registration details as a link and a phone number.
 */
namespace TransportMobileClient.Storage
{
    public record TelegramRegInfo(string Link, string PhoneNumber);
}
