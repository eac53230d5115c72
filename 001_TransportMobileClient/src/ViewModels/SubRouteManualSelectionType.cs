/*
 * Two manual sub-route selection modes, 0 and 1: without pass selection and with it.
 */
namespace TransportMobileClient.ViewModels
{
    public enum SubRouteManualSelectionType
    {
        NoPassSelection,
        WithPassSelection
    }
}
