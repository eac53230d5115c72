using System;
using System.IO;
using System.Linq;
using System.Text;

namespace TransportMobileClient.Utils
{
    public static class ResourceHelper
    {
        /// <summary>
        /// Reads the embedded resource of the type's assembly whose name ends with "." + fileName.
        /// </summary>
        public static string GetResourceUtf8(Type type, string fileName)
        {
            var assembly = type.Assembly;
            var name = assembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith("." + fileName))
                       ?? throw new FileNotFoundException($"Embedded resource '{fileName}' not found in {assembly.GetName().Name}");
            using var reader = new StreamReader(assembly.GetManifestResourceStream(name)!, Encoding.UTF8);
            return reader.ReadToEnd();
        }
    }
}
