// Stand-in for Syncfusion.SfBarcode.XForms (Syncfusion Essential Studio for Xamarin, not served here):
// SfBarcode draws Text as a QR code (QRCoder) into a PNG shown by an Image, again whenever Text or the
// settings object changes; XDimension is the module size in pixels.
namespace Syncfusion.SfBarcode.XForms
{
    using System.IO;
    using System.Text;
    using QRCoder;
    using Xamarin.Forms;

    public enum BarcodeSymbolType
    {
        QRCode
    }

    public enum QRErrorCorrectionLevel
    {
        Low,
        Medium,
        Quartile,
        High
    }

    public enum QRInputMode
    {
        NumericMode,
        AlphaNumericMode,
        BinaryMode
    }

    public class QRBarcodeSettings
    {
        public float XDimension { get; set; } = 4;

        public QRErrorCorrectionLevel ErrorCorrectionLevel { get; set; } = QRErrorCorrectionLevel.Low;

        public QRInputMode InputMode { get; set; } = QRInputMode.BinaryMode;
    }

    public class SfBarcode : ContentView
    {
        public static readonly BindableProperty TextProperty = Bp.Create<SfBarcode, string>(nameof(Text), null, b => b.Render());
        public static readonly BindableProperty ShowTextProperty = Bp.Create<SfBarcode, bool>(nameof(ShowText), true, b => b.Render());
        /// <summary>
        /// Symbology is stored but Render never reads it, so this stub always draws a QR code, and
        /// BarcodeSymbolType offers only QRCode; the real SfBarcode also draws linear symbologies
        /// such as Code 39 and Code 128.
        /// </summary>
        public static readonly BindableProperty SymbologyProperty = Bp.Create<SfBarcode, BarcodeSymbolType>(nameof(Symbology));
        public static readonly BindableProperty SymbologySettingsProperty = Bp.Create<SfBarcode, QRBarcodeSettings>(nameof(SymbologySettings), null, b => b.Render());

        private readonly Image image = new Image { StyleId = "barcode_image" };
        private readonly Label caption = new Label { StyleId = "barcode_text", HorizontalTextAlignment = TextAlignment.Center };

        public SfBarcode()
        {
            Content = new StackLayout { Children = { image, caption } };
            Render();
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public bool ShowText { get => (bool)GetValue(ShowTextProperty); set => SetValue(ShowTextProperty, value); }

        public BarcodeSymbolType Symbology { get => (BarcodeSymbolType)GetValue(SymbologyProperty); set => SetValue(SymbologyProperty, value); }

        public QRBarcodeSettings SymbologySettings { get => (QRBarcodeSettings)GetValue(SymbologySettingsProperty); set => SetValue(SymbologySettingsProperty, value); }

        private void Render()
        {
            caption.Text = Text;
            caption.IsVisible = ShowText && !string.IsNullOrEmpty(Text);
            if (string.IsNullOrEmpty(Text))
            {
                image.Source = null;
                return;
            }

            var settings = SymbologySettings ?? new QRBarcodeSettings();
            var level = settings.ErrorCorrectionLevel switch
            {
                QRErrorCorrectionLevel.High => QRCodeGenerator.ECCLevel.H,
                QRErrorCorrectionLevel.Quartile => QRCodeGenerator.ECCLevel.Q,
                QRErrorCorrectionLevel.Medium => QRCodeGenerator.ECCLevel.M,
                _ => QRCodeGenerator.ECCLevel.L,
            };
            using (var generator = new QRCodeGenerator())
            using (var data = settings.InputMode == QRInputMode.BinaryMode
                ? generator.CreateQrCode(Encoding.UTF8.GetBytes(Text), level)
                : generator.CreateQrCode(Text, level))
            {
                var png = new PngByteQRCode(data).GetGraphic(System.Math.Max(1, (int)settings.XDimension));
                image.Source = ImageSource.FromStream(() => new MemoryStream(png));
            }
        }
    }
}
