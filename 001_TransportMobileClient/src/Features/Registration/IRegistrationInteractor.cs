/*
 * Shows the successful-registration message and tries to choose a region for a phone number.
 */
using System.Threading.Tasks;

namespace TransportMobileClient.Features.Registration
{
    public interface IRegistrationInteractor
    {
        Task ShowSuccessfulRegistrationMessage(bool oldPrivenixUser, int reRegisterTimes);
        Task TryChooseRegion(string phoneNumber);
    }
}
