// Stand-in for ZXing.Net.Mobile.Forms' barcode image view (the package is not served here), written from the
// project's callers: a Xamarin.Forms view that encodes BarcodeValue with the served ZXing.Net into BarcodeMatrix
// whenever the value, the format or the options change. There is no drawing: BarcodeMatrix is what a screen shows.
using ZXing.Common;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : View
    {
        public static readonly BindableProperty BarcodeFormatProperty =
            BindableProperty.Create(nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView),
                BarcodeFormat.QR_CODE, propertyChanged: Encode);

        public static readonly BindableProperty BarcodeValueProperty =
            BindableProperty.Create(nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView),
                propertyChanged: Encode);

        public static readonly BindableProperty BarcodeOptionsProperty =
            BindableProperty.Create(nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView),
                propertyChanged: Encode);

        private static readonly BindablePropertyKey BarcodeMatrixPropertyKey =
            BindableProperty.CreateReadOnly(nameof(BarcodeMatrix), typeof(BitMatrix), typeof(ZXingBarcodeImageView), null);

        public static readonly BindableProperty BarcodeMatrixProperty = BarcodeMatrixPropertyKey.BindableProperty;

        public BarcodeFormat BarcodeFormat
        {
            get => (BarcodeFormat)GetValue(BarcodeFormatProperty);
            set => SetValue(BarcodeFormatProperty, value);
        }

        public string BarcodeValue
        {
            get => (string)GetValue(BarcodeValueProperty);
            set => SetValue(BarcodeValueProperty, value);
        }

        public EncodingOptions BarcodeOptions
        {
            get => (EncodingOptions)GetValue(BarcodeOptionsProperty);
            set => SetValue(BarcodeOptionsProperty, value);
        }

        /// <summary>
        /// The encoded barcode (true = dark module), or null while there is no value to encode.
        /// </summary>
        public BitMatrix BarcodeMatrix => (BitMatrix)GetValue(BarcodeMatrixProperty);

        private static void Encode(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (ZXingBarcodeImageView)bindable;
            BitMatrix matrix = null;
            if (!string.IsNullOrEmpty(view.BarcodeValue))
            {
                var writer = new BarcodeWriterGeneric
                {
                    Format = view.BarcodeFormat,
                    Options = view.BarcodeOptions ?? new EncodingOptions()
                };
                matrix = writer.Encode(view.BarcodeValue);
            }

            view.SetValue(BarcodeMatrixPropertyKey, matrix);
        }
    }
}
