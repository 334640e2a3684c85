// Stand-in for ZXing.Net.Mobile.Forms (not the real package): the scanner view (camera is the phone's) and the barcode image view.
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get => Get<bool>(); set => Set(value); }

        // (hook) The phone's camera read a code.
        public void RaiseScanResult(Result result) => OnScanResult?.Invoke(result);
    }

    public class ZXingBarcodeImageView : View
    {
        public string BarcodeValue { get => Get<string>(); set => Set(value); }
        public BarcodeFormat BarcodeFormat { get => Get<BarcodeFormat>(); set => Set(value); }
        public EncodingOptions BarcodeOptions { get => Get<EncodingOptions>(); set => Set(value); }
    }
}
