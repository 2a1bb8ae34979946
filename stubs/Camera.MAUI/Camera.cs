// Stand-in for the Camera.MAUI package (no registry serves it): a camera view that the phone
// stand-in drives (cameras found when its page is shown, QR codes seen, photos taken), a barcode
// image that keeps the text it shows, and the builder extension. Barcode results are real
// ZXing.Results.
using System.Collections.ObjectModel;
using Camera.MAUI.ZXingHelper;

namespace Camera.MAUI
{
    public enum ImageFormat { JPEG, PNG }

    public enum CameraResult { Success, AccessError, NoCameraSelected }

    public class CameraInfo
    {
        public string Name { get; set; }
        public string DeviceId { get; set; }
    }

    /// <summary>
    /// UseMauiCameraView returns the builder untouched here; the Camera.MAUI package registers the
    /// camera view's platform handlers in this call.
    /// </summary>
    public class CameraView : View
    {
        public static readonly BindableProperty BarCodeDetectionEnabledProperty =
            BindableProperty.Create(nameof(BarCodeDetectionEnabled), typeof(bool), typeof(CameraView), false);

        public bool BarCodeDetectionEnabled
        {
            get => (bool)GetValue(BarCodeDetectionEnabledProperty);
            set => SetValue(BarCodeDetectionEnabledProperty, value);
        }

        public ObservableCollection<CameraInfo> Cameras { get; } = new();
        public CameraInfo Camera { get; set; }
        public bool Running { get; private set; }

        public event EventHandler CamerasLoaded;
        public event BarcodeResultHandler BarcodeDetected;

        /// <summary>
        /// Only a missing Camera is refused here. The package also opens the device and can report
        /// AccessError, which this stub never returns.
        /// </summary>
        public Task<CameraResult> StartCameraAsync()
        {
            if (Camera == null) return Task.FromResult(CameraResult.NoCameraSelected);
            Running = true;
            return Task.FromResult(CameraResult.Success);
        }

        public Task<CameraResult> StopCameraAsync()
        {
            Running = false;
            return Task.FromResult(CameraResult.Success);
        }

        /// <summary>
        /// No frame is captured: the stub returns the assembly's placeholder.jpg resource, or null
        /// while stopped. The package returns the photo the camera took.
        /// </summary>
        public Task<Stream> TakePhotoAsync(ImageFormat imageFormat = ImageFormat.JPEG)
        {
            if (!Running) return Task.FromResult<Stream>(null);
            return Task.FromResult(typeof(CameraView).Assembly.GetManifestResourceStream("placeholder.jpg"));
        }

        // The phone's one back camera, found when the page that holds the view is shown.
        public void Load_Cameras()
        {
            if (Cameras.Count == 0)
                Cameras.Add(new CameraInfo { Name = "Back camera", DeviceId = "0" });
            CamerasLoaded?.Invoke(this, EventArgs.Empty);
        }

        // The camera sees a QR code: reported only while it runs and detection is on.
        public bool See_QR(string text)
        {
            if (!Running || !BarCodeDetectionEnabled) return false;
            var result = new ZXing.Result(text, System.Text.Encoding.ASCII.GetBytes(text), Array.Empty<ZXing.ResultPoint>(), ZXing.BarcodeFormat.QR_CODE);
            BarcodeDetected?.Invoke(this, new BarcodeEventArgs { Result = new[] { result } });
            return true;
        }
    }

    public class BarcodeImage : Image
    {
        public static readonly BindableProperty BarcodeProperty = BindableProperty.Create(nameof(Barcode), typeof(string), typeof(BarcodeImage), "");
        public static readonly BindableProperty BarcodeMarginProperty = BindableProperty.Create(nameof(BarcodeMargin), typeof(int), typeof(BarcodeImage), 5);
        public static readonly BindableProperty BarcodeWidthProperty = BindableProperty.Create(nameof(BarcodeWidth), typeof(int), typeof(BarcodeImage), 200);
        public static readonly BindableProperty BarcodeHeightProperty = BindableProperty.Create(nameof(BarcodeHeight), typeof(int), typeof(BarcodeImage), 200);
        public static readonly BindableProperty BarcodeBackgroundProperty = BindableProperty.Create(nameof(BarcodeBackground), typeof(Color), typeof(BarcodeImage), Colors.White);
        public static readonly BindableProperty BarcodeForegroundProperty = BindableProperty.Create(nameof(BarcodeForeground), typeof(Color), typeof(BarcodeImage), Colors.Black);
        public static readonly BindableProperty BarcodeFormatProperty = BindableProperty.Create(nameof(BarcodeFormat), typeof(ZXing.BarcodeFormat), typeof(BarcodeImage), ZXing.BarcodeFormat.QR_CODE);

        public string Barcode { get => (string)GetValue(BarcodeProperty); set => SetValue(BarcodeProperty, value); }
        public int BarcodeMargin { get => (int)GetValue(BarcodeMarginProperty); set => SetValue(BarcodeMarginProperty, value); }
        public int BarcodeWidth { get => (int)GetValue(BarcodeWidthProperty); set => SetValue(BarcodeWidthProperty, value); }
        public int BarcodeHeight { get => (int)GetValue(BarcodeHeightProperty); set => SetValue(BarcodeHeightProperty, value); }
        public Color BarcodeBackground { get => (Color)GetValue(BarcodeBackgroundProperty); set => SetValue(BarcodeBackgroundProperty, value); }
        public Color BarcodeForeground { get => (Color)GetValue(BarcodeForegroundProperty); set => SetValue(BarcodeForegroundProperty, value); }
        public ZXing.BarcodeFormat BarcodeFormat { get => (ZXing.BarcodeFormat)GetValue(BarcodeFormatProperty); set => SetValue(BarcodeFormatProperty, value); }
    }

    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCameraView(this MauiAppBuilder builder) => builder;
    }
}

namespace Camera.MAUI.ZXingHelper
{
    public delegate void BarcodeResultHandler(object sender, BarcodeEventArgs args);

    public class BarcodeEventArgs : EventArgs
    {
        public ZXing.Result[] Result { get; init; }
    }
}
