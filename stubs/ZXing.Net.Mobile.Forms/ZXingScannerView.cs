// Stand-in for ZXing.Net.Mobile.Forms: the camera's scanner view and its overlay. The device's scan command hands the
// code to the open view, which reports it as a ZXing.Net result.
using System;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);
        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);
        /// <summary>
        /// Only stored here; no torch turns on, unlike the real view.
        /// </summary>
        public static readonly BindableProperty IsTorchOnProperty = BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false);
        public static readonly BindableProperty ResultProperty = BindableProperty.Create(nameof(Result), typeof(Result), typeof(ZXingScannerView), null, BindingMode.TwoWay);
        public static readonly BindableProperty ScanResultCommandProperty = BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView));

        public event Action<Result> OnScanResult;

        public bool IsScanning { get => (bool)GetValue(IsScanningProperty); set => SetValue(IsScanningProperty, value); }
        public bool IsAnalyzing { get => (bool)GetValue(IsAnalyzingProperty); set => SetValue(IsAnalyzingProperty, value); }
        public bool IsTorchOn { get => (bool)GetValue(IsTorchOnProperty); set => SetValue(IsTorchOnProperty, value); }
        public Result Result { get => (Result)GetValue(ResultProperty); set => SetValue(ResultProperty, value); }
        public ICommand ScanResultCommand { get => (ICommand)GetValue(ScanResultCommandProperty); set => SetValue(ScanResultCommandProperty, value); }

        /// <summary>The camera reads <paramref name="code"/>; nothing is read while the view is not scanning and analyzing.</summary>
        public bool RaiseScanResult(string code)
        {
            if (!IsScanning || !IsAnalyzing)
                return false;
            // The format is always EAN_13 with no raw bytes or points, whatever the code, unlike a
            // real decode.
            var result = new Result(code, null, null, BarcodeFormat.EAN_13);
            Result = result;
            OnScanResult?.Invoke(result);
            if (ScanResultCommand?.CanExecute(result) == true)
                ScanResultCommand.Execute(result);
            return true;
        }
    }

    public class ZXingDefaultOverlay : Grid
    {
        public event EventHandler FlashButtonClicked;

        public string TopText { get; set; }
        public string BottomText { get; set; }
        public bool ShowFlashButton { get; set; }

        /// <summary>
        /// Lets the device press the flash button, which has no drawn button here.
        /// </summary>
        public void SendFlashButtonClicked() => FlashButtonClicked?.Invoke(this, EventArgs.Empty);
    }
}
