using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using DryIoc;
using Prism.DryIoc;
using Prism.Mvvm;
using Prism.Navigation;
using TransportMobileClient.Behaviors;
using TransportMobileClient.Controls;
using TransportMobileClient.Converters;
using TransportMobileClient.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TransportMobileClient.Tests
{
    /// <summary>
    /// The pages' XAML with the app's resources, and the shared view types the pages rest on: the phone
    /// mask of the registration pages and the values of the converters.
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
            Assert.Contains("TelegramPhoneVerificationPage", loaded);
            Assert.Contains("RegionSelectionDialog", loaded);
        }

        [Fact]
        public void PhoneMaskLaysTypedDigitsIntoTheMaskAndDropsWhatGoesBeyondIt()
        {
            var phone = new CustomEntry();
            phone.Behaviors.Add(new MaskedBehavior { Mask = "XXX XXX-XX-XX" });
            var seen = new List<string>();
            foreach (var typed in new[] { "912", "9123", "9123456789", "912 345-67-890", "912 345-" })
            {
                phone.Text = typed;
                seen.Add(phone.Text);
            }

            Assert.Equal(new[] { "912", "912 3", "912 345-67-89", "912 345-67-89", "912 345" }, seen);
        }

        [Fact]
        public void BooleanZeroAndCollectionConvertersGiveThePagesValues()
        {
            object Convert(IValueConverter converter, object value) =>
                converter.Convert(value, typeof(object), null, CultureInfo.InvariantCulture);

            Assert.Equal(new object[] { false, true }, new[] { Convert(new BoolNotConverter(), true), Convert(new BoolNotConverter(), false) });
            Assert.Equal(new object[] { 0.0, 1.0 }, new[] { Convert(new BoolNotToOpacityConverter(), true), Convert(new BoolNotToOpacityConverter(), false) });
            var validToColor = new BoolToColorConverter { True = Color.Blue, False = Color.Gray };
            Assert.Equal(new object[] { Color.Blue, Color.Gray }, new[] { Convert(validToColor, true), Convert(validToColor, false) });
            Assert.Equal(new object[] { true, false }, new[] { Convert(new EmptyCollectionToVisibilityConverter(), new List<int>()), Convert(new EmptyCollectionToVisibilityConverter(), new List<int> { 1 }) });
            Assert.Equal(new object[] { true, false }, new[] { Convert(new ZeroToVisibilityConverter(), 0m), Convert(new ZeroToVisibilityConverter(), 2m) });
            Assert.Equal(new object[] { false, true }, new[] { Convert(new ZeroToInvisibilityConverter(), 0m), Convert(new ZeroToInvisibilityConverter(), 2m) });
            Assert.Equal(new object[] { 0.0, 1.0 }, new[] { Convert(new ZeroToOpacityConverter(), 0m), Convert(new ZeroToOpacityConverter(), 2m) });
        }

        [Fact]
        public void TicketStateAndPhoneConvertersGiveThePagesValues()
        {
            var stateToColor = new TicketStateToColorConverter
            {
                Unsent = Color.Gray, Confirmed = Color.Green, CancellationRequested = Color.Yellow,
                Cancelled = Color.Red, ConfirmedButOld = Color.Black
            };
            var colors = new List<object>();
            var texts = new List<object>();
            foreach (TicketStates state in Enum.GetValues(typeof(TicketStates)))
            {
                colors.Add(stateToColor.Convert(state, typeof(Color), null, CultureInfo.InvariantCulture));
                texts.Add(new TicketStateToTextConverter().Convert(state, typeof(string), null, CultureInfo.InvariantCulture));
            }

            Assert.Equal(new object[] { Color.Gray, Color.Green, Color.Yellow, Color.Red, Color.Black }, colors);
            Assert.Equal(new object[] { "Отправляется", "Оплачен", "Запрошен возврат", "Возврат произведен", "Оплачен" }, texts);
            var phoneWithSpaces = new PhoneToPhoneWithSpacesConverter();
            Assert.Equal("+7 912 345 67 89", phoneWithSpaces.Convert("+79123456789", typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal("12345", phoneWithSpaces.Convert("12345", typeof(string), null, CultureInfo.InvariantCulture));
        }
    }
}
