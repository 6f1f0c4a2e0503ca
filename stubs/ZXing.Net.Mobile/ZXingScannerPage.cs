// Stand-in for ZXing.Net.Mobile.Forms ZXingScannerPage and ZXing.Mobile.MobileBarcodeScanningOptions: the
// camera scanner page. It has no camera: a test or driver "scans" a code with Scan(text), which raises
// OnScanResult with a ZXing.Result (from the served ZXing.Net) for a QR code of that text.
using System;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool TryHarder { get; set; }
        public bool AutoRotate { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(ZXing.Result result);

        public event ScanResultDelegate OnScanResult;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            Options = options;
            Overlay = customOverlay;
        }

        public MobileBarcodeScanningOptions Options { get; }
        public View Overlay { get; }
        public bool HasTorch { get; set; }
        public bool IsScanning { get; set; } = true;

        /* El lector ve un codigo QR con este texto */
        public void Scan(string text)
        {
            if (!IsScanning) return;
            OnScanResult?.Invoke(new ZXing.Result(text, null, null, BarcodeFormat.QR_CODE));
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init() { }
    }
}
