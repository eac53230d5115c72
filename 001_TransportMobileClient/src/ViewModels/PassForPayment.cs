/*
 * Bundles a Pass with its ActivePass as one immutable value.
 */
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels
{
    public record PassForPayment(Pass Pass, ActivePass ActivePass);
}
