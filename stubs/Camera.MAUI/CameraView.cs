// Stands in for the Camera.MAUI package (camera preview and barcode scanning), which needs Android's
// camera. The device's camera "sees" the image file named by MONITOR_CAMERA_IMAGE: starting the
// camera with barcode detection on decodes that image with ZXing.Net and reports what it finds.
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using SkiaSharp;
using ZXing;
using ZXing.Common;

namespace Camera.MAUI
{
    // The app names the event's arguments as ZXingHelper.BarcodeEventArgs with only `using Camera.MAUI;`.
    public static class ZXingHelper
    {
        public class BarcodeEventArgs : EventArgs
        {
            public Result[] Result { get; init; } = [];
        }
    }

    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCameraView(this MauiAppBuilder builder) => builder;
    }

    public delegate void BarcodeResultHandler(object sender, ZXingHelper.BarcodeEventArgs args);

    public enum CameraResult { Success }

    public class CameraInfo
    {
    }

    public class CameraView : View
    {
        /// <summary>How long the camera takes to give its first frame after it starts.</summary>
        static readonly TimeSpan FirstFrame = TimeSpan.FromMilliseconds(300);

        bool _camerasLoaded;

        public event EventHandler? CamerasLoaded;
        public event BarcodeResultHandler? BarcodeDetected;

        public ObservableCollection<CameraInfo> Cameras { get; } = new();

        public CameraInfo? Camera { get; set; }
        public bool BarCodeDetectionEnabled { get; set; }
        public bool TorchEnabled { get; set; }

        protected override void OnPropertyChanged(string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // The view joins a window when its page is shown: the camera hardware is found then.
            if (propertyName == nameof(Window) && Window != null) AttachCamera();
        }

        void AttachCamera()
        {
            if (_camerasLoaded) return;
            _camerasLoaded = true;
            OnDispatcher(Dispatcher, () =>
            {
                Cameras.Add(new CameraInfo());
                CamerasLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        public void ForceAutoFocus() { }

        public Task<CameraResult> StartCameraAsync()
        {
            if (BarCodeDetectionEnabled) _ = ScanAsync();
            return Task.FromResult(CameraResult.Success);
        }

        public Task<CameraResult> StopCameraAsync() => Task.FromResult(CameraResult.Success);

        async Task ScanAsync()
        {
            await Task.Delay(FirstFrame);
            var results = await Task.Run(() => Decode(Environment.GetEnvironmentVariable("MONITOR_CAMERA_IMAGE")));
            if (results.Length == 0)
            {
                Console.WriteLine("[camera] no code seen");
                return;
            }
            BarcodeDetected?.Invoke(this, new ZXingHelper.BarcodeEventArgs { Result = results });
        }

        static Result[] Decode(string? imagePath)
        {
            try
            {
                if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath)) return [];
                using var decoded = SKBitmap.Decode(imagePath);
                if (decoded == null) return [];
                using var rgba = decoded.Copy(SKColorType.Rgba8888);
                var source = new RGBLuminanceSource(rgba.Bytes, rgba.Width, rgba.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
                var reader = new BarcodeReaderGeneric
                {
                    AutoRotate = true,
                    Options = new DecodingOptions { PossibleFormats = [BarcodeFormat.QR_CODE], TryHarder = true },
                };
                return reader.Decode(source) is { } one ? [one] : [];
            }
            catch (Exception e)
            {
                Console.WriteLine($"[camera] cannot read {imagePath}: {e.Message}");
                return [];
            }
        }

        static void OnDispatcher(IDispatcher? dispatcher, Action action)
        {
            if (dispatcher == null || !dispatcher.Dispatch(action)) action();
        }
    }
}
