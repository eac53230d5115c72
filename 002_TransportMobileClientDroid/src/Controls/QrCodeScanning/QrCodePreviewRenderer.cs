/*
 * Connects the shared QrCodePreview element to the Android AndroidQrCodePreview. It creates the
 * native view once, forwards each scanned value to the element's OnBarcodeScanned command, and
 * copies the element's top and bottom texts when an element is attached.
 */
using System;
using Android.Content;
using TransportMobileClient.Droid.Controls.QrCodeScanning;
using TransportMobileClient.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(QrCodePreview), typeof(QrCodePreviewRenderer))]

namespace TransportMobileClient.Droid.Controls.QrCodeScanning
{
    public class QrCodePreviewRenderer : ViewRenderer<QrCodePreview, AndroidQrCodePreview>
    {
        /// <summary>
        /// Holds the delegate added to the native event, so that the same instance can be removed
        /// when the element changes.
        /// </summary>
        private Action<string> _onBarcodeScanned;

        public QrCodePreviewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<QrCodePreview> e)
        {
            base.OnElementChanged(e);
            
            if (Control == null)
            {
                SetNativeControl(new AndroidQrCodePreview(Context));
            }

            // The old element's command no longer gets the scans.
            if (e.OldElement != null)
            {
                Control.OnBarcodeScanned -= _onBarcodeScanned;
            }

            if (e.NewElement != null)
            {
                BindNativeControl(Control, e.NewElement);
            }
        }

        private void BindNativeControl(AndroidQrCodePreview androidControl, QrCodePreview xamarinControl)
        {
            _onBarcodeScanned = barcode => xamarinControl.OnBarcodeScanned.Execute(barcode);
            androidControl.OnBarcodeScanned += _onBarcodeScanned;
            // The texts are copied once here; later changes on the element are not pushed to the
            // native view.
            androidControl.TopText = xamarinControl.TopText;
            androidControl.BottomText = xamarinControl.BottomText;
        }
    }
}
