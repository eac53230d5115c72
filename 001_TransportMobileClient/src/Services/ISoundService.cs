/*
 * Plays an asynchronous beep and a synchronous ticket-verified sound.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TransportMobileClient.Services
{
    public interface ISoundService
    {
        Task Beep();
        void TicketVerified();
    }
}
