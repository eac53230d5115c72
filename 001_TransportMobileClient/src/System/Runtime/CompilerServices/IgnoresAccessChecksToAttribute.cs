// Compiled bindings (XamlC) set two-way bound view-model properties through their setters, private ones included;
// Mono, which runs the app on a phone, lets that call through, while .NET checks it. This attribute, which .NET
// reads by name, lets the app's own code make those calls here as on the phone.
[assembly: System.Runtime.CompilerServices.IgnoresAccessChecksTo("TransportMobileClient")]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        public IgnoresAccessChecksToAttribute(string assemblyName)
        {
            AssemblyName = assemblyName;
        }

        public string AssemblyName { get; }
    }
}
