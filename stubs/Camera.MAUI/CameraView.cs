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

    public enum CameraResult { Success, NoCameraSelected }

    public class CameraInfo
    {
        public string Name { get; init; } = "";
    }

    public class CameraView : View
    {
        public static readonly BindableProperty CameraProperty =
            BindableProperty.Create(nameof(Camera), typeof(CameraInfo), typeof(CameraView));

        public static readonly BindableProperty BarCodeDetectionEnabledProperty =
            BindableProperty.Create(nameof(BarCodeDetectionEnabled), typeof(bool), typeof(CameraView), false);

        public static readonly BindableProperty TorchEnabledProperty =
            BindableProperty.Create(nameof(TorchEnabled), typeof(bool), typeof(CameraView), false);

        /// <summary>How long the camera takes to give its first frame after it starts.</summary>
        static readonly TimeSpan FirstFrame = TimeSpan.FromMilliseconds(300);

        bool _camerasLoaded;
        int _session; // bumped by every start and stop, so a stopped camera reports nothing

        public event EventHandler? CamerasLoaded;
        public event BarcodeResultHandler? BarcodeDetected;

        public ObservableCollection<CameraInfo> Cameras { get; } = new();

        public CameraInfo? Camera
        {
            get => (CameraInfo?)GetValue(CameraProperty);
            set => SetValue(CameraProperty, value);
        }

        public bool BarCodeDetectionEnabled
        {
            get => (bool)GetValue(BarCodeDetectionEnabledProperty);
            set => SetValue(BarCodeDetectionEnabledProperty, value);
        }

        public bool TorchEnabled
        {
            get => (bool)GetValue(TorchEnabledProperty);
            set => SetValue(TorchEnabledProperty, value);
        }

        public CameraView()
        {
            HandlerChanged += (_, _) => { if (Handler != null) AttachCamera(); };
        }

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
                Cameras.Add(new CameraInfo { Name = "Back camera" });
                CamerasLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        public void ForceAutoFocus() { }

        public Task<CameraResult> StartCameraAsync()
        {
            if (Camera == null) return Task.FromResult(CameraResult.NoCameraSelected);
            var session = Interlocked.Increment(ref _session);
            if (BarCodeDetectionEnabled) _ = ScanAsync(session, Dispatcher);
            return Task.FromResult(CameraResult.Success);
        }

        public Task<CameraResult> StopCameraAsync()
        {
            Interlocked.Increment(ref _session);
            return Task.FromResult(CameraResult.Success);
        }

        async Task ScanAsync(int session, IDispatcher? dispatcher)
        {
            await Task.Delay(FirstFrame);
            var results = await Task.Run(() => Decode(Environment.GetEnvironmentVariable("MONITOR_CAMERA_IMAGE")));
            if (session != Volatile.Read(ref _session)) return;
            if (results.Length == 0)
            {
                Console.WriteLine("[camera] no code seen");
                return;
            }
            OnDispatcher(dispatcher, () =>
            {
                if (session == Volatile.Read(ref _session) && BarCodeDetectionEnabled)
                    BarcodeDetected?.Invoke(this, new ZXingHelper.BarcodeEventArgs { Result = results });
            });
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
                return reader.DecodeMultiple(source) ?? (reader.Decode(source) is { } one ? [one] : []);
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
