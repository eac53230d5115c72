/*
 * Resolves every page and dialog type in the app assembly that the container has registered by
 * name, binds each to its located view model on the host's thread, and collects every exception
 * into one failure list. Binding log lines about a missing property go into the same list. A log
 * listener is added before the loop and removed after it, so binding errors raised while the XAML
 * loads are caught.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AndroidHost;
using DryIoc;
using Prism.DryIoc;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using Xunit;

namespace TransportMobileClient.Tests
{
    /// <summary>
    /// The pages' XAML with the app's resources.
    /// </summary>
    [Collection(HostCollection.Name)]
    public class ViewTypesTests
    {
        [Fact]
        public async Task EveryRegisteredPageAndDialogLoadsItsXamlWithItsViewModelBound()
        {
            await using var server = await StubServer.Start();
            using var host = HostApp.Start(HostCollection.NewDataDir(), server.BaseUrl.ToString());
            var failures = new List<string>();
            var loaded = new List<string>();
            var bindingLog = new Xamarin.Forms.Internals.DelegateLogListener((category, message) =>
            {
                // A two-way binding to a read-only property (a command) is logged too; only a property
                // missing from the bound type is a failure.
                var missing = System.Text.RegularExpressions.Regex.Match(message, "'(.+)' property not found on '(.+?)'");
                // The pattern captures the property name and the bound type's name. The message
                // counts as a failure when that type is not in the app assembly or has no such
                // public property, so a logged read-only command property passes.
                if (missing.Success && typeof(App).Assembly.GetType(missing.Groups[2].Value)?.GetProperty(missing.Groups[1].Value) == null)
                    failures.Add(message);
            });
            Xamarin.Forms.Internals.Log.Listeners.Add(bindingLog);

            host.Invoke(() =>
            {
                var provider = host.App.Container;
                var container = ((DryIocContainerExtension)provider).Instance;
                foreach (var type in typeof(App).Assembly.GetTypes())
                {
                    var kind = typeof(Page).IsAssignableFrom(type) ? typeof(Page) : typeof(View).IsAssignableFrom(type) ? typeof(View) : null;
                    if (kind == null || loaded.Contains(type.Name) || !container.IsRegistered(kind, type.Name)) continue;
                    try
                    {
                        // Each view and each view model gets its own navigation service, passed as
                        // a typed extra argument for constructors that ask for one.
                        var navigation = (typeof(INavigationService), (object)new PageNavigationService(provider));
                        var view = (BindableObject)provider.Resolve(kind, type.Name, navigation);
                        var viewModelType = ViewModelLocationProvider.GetViewModelType(view.GetType());
                        if (viewModelType != null) view.BindingContext = provider.Resolve(viewModelType, navigation);
                        loaded.Add(type.Name);
                    }
                    catch (Exception e)
                    {
                        failures.Add($"{type.Name}: {e.Message}");
                    }
                }
            });
            Xamarin.Forms.Internals.Log.Listeners.Remove(bindingLog);

            Assert.True(failures.Count == 0, string.Join("\n", failures));
            // Both named pages must have loaded, so the test cannot pass by skipping every type.
            Assert.Contains("TelegramPhoneVerificationPage", loaded);
            Assert.Contains("RegionSelectionDialog", loaded);
        }
    }
}
