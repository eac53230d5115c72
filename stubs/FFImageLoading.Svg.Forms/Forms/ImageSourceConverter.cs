// Stand-in for FFImageLoading's ImageSourceConverter, written from the project's callers: "resource://NAME" gives a
// source reading the embedded resource NAME from the loaded assembly that holds it; other strings are converted
// as Xamarin.Forms converts them (URIs and file names).
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class ImageSourceConverter : TypeConverter
    {
        private const string ResourceScheme = "resource://";

        public override object ConvertFromInvariantString(string value)
        {
            if (value != null && value.StartsWith(ResourceScheme, StringComparison.OrdinalIgnoreCase))
            {
                var resourceName = value.Substring(ResourceScheme.Length);
                var assembly = EmbeddedResources.FindAssembly(resourceName);
                if (assembly != null)
                {
                    return ImageSource.FromResource(resourceName, assembly);
                }
            }

            return new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString(value);
        }
    }
}
