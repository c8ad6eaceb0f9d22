// Stand-in for Camera.MAUI (not served here): the camera view; the launcher hands it what the camera sees through Show(text).
using System.Collections.ObjectModel;
using Camera.MAUI.ZXingHelper;
using ZXing;

namespace Camera.MAUI
{
    public enum CameraPosition
    {
        Unknown,
        Back,
        Front,
    }

    public enum CameraResult
    {
        Success,
        AccessDenied,
        NoCameraSelected,
        AccessError,
        NotInitiated,
    }

    public class CameraInfo
    {
        public string Name { get; set; }
        public string DeviceId { get; set; }
        public CameraPosition Position { get; set; }
        public bool HasFlashUnit { get; set; }

        public override string ToString() => Name;
    }

    public delegate void BarcodeResultHandler(object sender, BarcodeEventArgs args);

    /// <summary>
    /// The camera preview. The device has one back camera with a torch; it sees nothing until <see cref="Show"/> is
    /// called, which reports the text as a decoded QR code while barcode detection is enabled.
    /// </summary>
    public class CameraView : View
    {
        private static readonly List<WeakReference<CameraView>> Views = new List<WeakReference<CameraView>>();

        public static readonly BindableProperty CamerasProperty = BindableProperty.Create(nameof(Cameras), typeof(ObservableCollection<CameraInfo>), typeof(CameraView), null);
        public static readonly BindableProperty CameraProperty = BindableProperty.Create(nameof(Camera), typeof(CameraInfo), typeof(CameraView), null);
        public static readonly BindableProperty BarCodeDetectionEnabledProperty = BindableProperty.Create(nameof(BarCodeDetectionEnabled), typeof(bool), typeof(CameraView), false);
        public static readonly BindableProperty BarCodeResultsProperty = BindableProperty.Create(nameof(BarCodeResults), typeof(Result[]), typeof(CameraView), null, BindingMode.OneWayToSource);
        public static readonly BindableProperty TorchEnabledProperty = BindableProperty.Create(nameof(TorchEnabled), typeof(bool), typeof(CameraView), false);

        public CameraView()
        {
            Cameras = new ObservableCollection<CameraInfo>
            {
                new CameraInfo { Name = "Back camera", DeviceId = "0", Position = CameraPosition.Back, HasFlashUnit = true },
            };
            lock (Views)
            {
                Views.RemoveAll(w => !w.TryGetTarget(out _));
                Views.Add(new WeakReference<CameraView>(this));
            }
        }

        public event EventHandler CamerasLoaded;

        public event BarcodeResultHandler BarcodeDetected;

        /// <summary>Camera views not yet collected, oldest first.</summary>
        public static IReadOnlyList<CameraView> Live
        {
            get
            {
                lock (Views)
                {
                    return Views.Select(w => w.TryGetTarget(out var v) ? v : null).Where(v => v != null).ToList();
                }
            }
        }

        /// <summary>The newest live view that is in a window, else the newest live view, else null.</summary>
        public static CameraView Current
        {
            get
            {
                var live = Live;
                return live.LastOrDefault(v => v.Window != null) ?? live.LastOrDefault();
            }
        }

        public ObservableCollection<CameraInfo> Cameras
        {
            get => (ObservableCollection<CameraInfo>)GetValue(CamerasProperty);
            set => SetValue(CamerasProperty, value);
        }

        public CameraInfo Camera
        {
            get => (CameraInfo)GetValue(CameraProperty);
            set => SetValue(CameraProperty, value);
        }

        public bool BarCodeDetectionEnabled
        {
            get => (bool)GetValue(BarCodeDetectionEnabledProperty);
            set => SetValue(BarCodeDetectionEnabledProperty, value);
        }

        public Result[] BarCodeResults
        {
            get => (Result[])GetValue(BarCodeResultsProperty);
            set => SetValue(BarCodeResultsProperty, value);
        }

        public bool TorchEnabled
        {
            get => (bool)GetValue(TorchEnabledProperty);
            set => SetValue(TorchEnabledProperty, value);
        }

        /// <summary>True between a successful StartCameraAsync and StopCameraAsync.</summary>
        public bool IsStarted { get; private set; }

        protected override void OnHandlerChanged()
        {
            base.OnHandlerChanged();
            if (Handler != null)
            {
                CamerasLoaded?.Invoke(this, EventArgs.Empty);
            }
        }

        public Task<CameraResult> StartCameraAsync(Size resolution = default)
        {
            if (Camera == null)
            {
                return Task.FromResult(CameraResult.NoCameraSelected);
            }
            IsStarted = true;
            return Task.FromResult(CameraResult.Success);
        }

        public Task<CameraResult> StopCameraAsync()
        {
            IsStarted = false;
            return Task.FromResult(CameraResult.Success);
        }

        public void ForceAutoFocus()
        {
        }

        /// <summary>
        /// What the camera sees: a QR code holding <paramref name="text"/>. Raises BarcodeDetected (and sets
        /// BarCodeResults) when detection is enabled; returns whether it was detected.
        /// </summary>
        public bool Show(string text)
        {
            if (!BarCodeDetectionEnabled)
            {
                return false;
            }
            var results = new[] { new Result(text, System.Text.Encoding.UTF8.GetBytes(text), Array.Empty<ResultPoint>(), BarcodeFormat.QR_CODE) };
            BarCodeResults = results;
            BarcodeDetected?.Invoke(this, new BarcodeEventArgs { Result = results });
            return true;
        }
    }
}

namespace Camera.MAUI.ZXingHelper
{
    public class BarcodeEventArgs : EventArgs
    {
        public Result[] Result { get; init; }
    }
}
