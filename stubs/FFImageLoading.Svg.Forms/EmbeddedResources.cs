// Part of the FFImageLoading stand-in: finds which loaded assembly embeds a resource of a given name.
using System;
using System.Linq;
using System.Reflection;

namespace FFImageLoading
{
    internal static class EmbeddedResources
    {
        public static Assembly FindAssembly(string resourceName)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => !assembly.IsDynamic)
                .FirstOrDefault(assembly => assembly.GetManifestResourceNames().Contains(resourceName));
        }
    }
}
