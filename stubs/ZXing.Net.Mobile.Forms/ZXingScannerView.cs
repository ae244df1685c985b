// Stands in for ZXing.Net.Mobile.Forms' scanner view: there is no camera, so the text of a code held
// up to it arrives through Scan (the text screen's `scan TEXT`), and is read only while scanning and
// analysing, as the camera's would be.
using System.Windows.Input;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);
        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);
        public static readonly BindableProperty ResultProperty = BindableProperty.Create(nameof(Result), typeof(Result), typeof(ZXingScannerView), null, BindingMode.OneWayToSource);
        public static readonly BindableProperty ScanResultCommandProperty = BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView));

        public bool IsScanning { get => (bool)GetValue(IsScanningProperty); set => SetValue(IsScanningProperty, value); }
        public bool IsAnalyzing { get => (bool)GetValue(IsAnalyzingProperty); set => SetValue(IsAnalyzingProperty, value); }
        public Result Result { get => (Result)GetValue(ResultProperty); set => SetValue(ResultProperty, value); }
        public ICommand ScanResultCommand { get => (ICommand)GetValue(ScanResultCommandProperty); set => SetValue(ScanResultCommandProperty, value); }

        public void Scan(string text)
        {
            if (!IsScanning || !IsAnalyzing)
                return;

            Result = new Result(text, null, null, BarcodeFormat.QR_CODE);
            if (ScanResultCommand?.CanExecute(Result) == true)
                ScanResultCommand.Execute(Result);
        }
    }
}
