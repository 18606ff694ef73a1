// Stand-in for the ZXing.Net.Mobile.Forms package: the camera view. The host hands it camera
// frames (ProcessFrame); each is decoded with ZXing.Net and raised through OnScanResult while
// IsScanning.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        // Every single 1D format (All_1D is a mask, not a format of its own) and QR codes.
        static readonly List<BarcodeFormat> Formats = System.Enum.GetValues(typeof(BarcodeFormat))
            .Cast<BarcodeFormat>()
            .Where(f => f != BarcodeFormat.All_1D && (f & BarcodeFormat.All_1D) == f && f != 0)
            .Concat(new[] { BarcodeFormat.QR_CODE })
            .ToList();

        readonly BarcodeReaderGeneric reader = new BarcodeReaderGeneric();

        public ZXingScannerView()
        {
            reader.Options.TryHarder = true;
            reader.Options.PossibleFormats = Formats;
        }

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }

        /// <summary>
        /// A camera frame in BGRA32, as ZXing.Net's BarcodeWriterPixelData gives; ignored while
        /// not scanning or when nothing decodes.
        /// </summary>
        public void ProcessFrame(byte[] bgra32, int width, int height)
        {
            if (!IsScanning)
            {
                return;
            }

            var source = new RGBLuminanceSource(bgra32, width, height, RGBLuminanceSource.BitmapFormat.BGRA32);
            var result = reader.Decode(source);
            if (result != null && IsScanning)
            {
                OnScanResult?.Invoke(result);
            }
        }
    }
}
