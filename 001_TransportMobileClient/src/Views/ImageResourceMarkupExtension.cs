/*
 * A XAML markup extension that turns its Source string, given as element content, into an image
 * loaded from an embedded resource through ImageSource.FromResource. It returns null when Source
 * is unset, and the non-generic ProvideValue forwards to the typed one.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [ContentProperty(nameof(Source))]
    public class ImageResourceMarkupExtension : IMarkupExtension<ImageSource>
    {
        public string Source { get; set; }
        public ImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }

            return ImageSource.FromResource(Source);
            
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
            => ProvideValue(serviceProvider);

    }
}
