/*
 * Shows a camera preview that scans QR codes with ML Kit and raises one event with the first value
 * decoded. Construction inflates the layout, binds its views and asks CameraX for the camera
 * provider. Once the provider is ready on the main thread, preview, capture and analysis use cases
 * are bound to the hosting activity's lifecycle. Frames are analysed on a single-thread executor
 * by LuminosityAnalyzer, whose callback shuts that executor down after the first hit. Pinch
 * gestures change the zoom, a button toggles the torch, and a lifecycle observer reapplies the
 * torch on start. Dispose undoes the binding, the observer, the executor and the scanner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Tasks;
using Android.Util;
using Android.Widget;
using AndroidX.Camera.Core;
using AndroidX.Camera.Lifecycle;
using AndroidX.Camera.View;
using AndroidX.Core.Content;
using AndroidX.Lifecycle;
using AndroidX.ConstraintLayout.Widget;
using Java.Interop;
using Java.Lang;
using Java.Util.Concurrent;
using TransportMobileClient.Annotations;
using TransportMobileClient.Utils;
using Xamarin.Google.MLKit.Vision.BarCode;
using Xamarin.Google.MLKit.Vision.Barcode.Common;
using Xamarin.Google.MLKit.Vision.Common;
using Exception = System.Exception;
using Android.Views;
using ScaleGestureDetector = Android.Views.ScaleGestureDetector;
using ILogger = NLog.ILogger;

namespace TransportMobileClient.Droid.Controls.QrCodeScanning
{
    public class AndroidQrCodePreview : ConstraintLayout
    {
        private static readonly ILogger Log = Logs.Get<AndroidQrCodePreview>();
        private PreviewView _previewView;
        private TextView _zoomInfo;
        private TextView _topText;
        private TextView _bottomText;
        private ImageView _flashlight;
        /// <summary>
        /// Single thread on which frames are analysed. It is shut down after the first scanned code
        /// and again in Dispose.
        /// </summary>
        private IExecutorService _cameraExecutor;
        private ICamera _camera;
        /// <summary>
        /// Wanted torch state, kept even while no camera is bound, so that UpdateFlashlight can
        /// apply it later.
        /// </summary>
        private bool _isFlashlightTurnedOn;
        private ScaleGestureDetector _scaleGestureDetector;
        /// <summary>
        /// Kept so that Dispose can close the analyzer's ML Kit scanner client.
        /// </summary>
        private LuminosityAnalyzer _analyzer;
        private ProcessCameraProvider _cameraProvider;
        private UseCase[] _useCases;
        private AndroidX.Lifecycle.Lifecycle _lifecycle;
        private ActivityLifecycleObserver _lifecycleObserver;
        
        /// <summary>
        /// Every constructor runs Init, so the camera starts as soon as the view is created,
        /// whether from code or from layout inflation.
        /// </summary>
        public AndroidQrCodePreview(Context context) : base(context) => Init();
        public AndroidQrCodePreview(Context context, IAttributeSet? attrs) : base(context, attrs) => Init();
        public AndroidQrCodePreview(Context context, IAttributeSet? attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => Init();
        public AndroidQrCodePreview(Context context, IAttributeSet? attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) => Init();

        /// <summary>
        /// Raised at most once per instance, with the first decoded value; a subscriber has to be
        /// attached before a code is found.
        /// </summary>
        public event Action<string> OnBarcodeScanned;

        /// <summary>
        /// These properties read and write the layout's text views directly, so they work only
        /// after Init has bound them.
        /// </summary>
        public string TopText
        {
            get => _topText.Text;
            set => _topText.Text = value;
        }

        public string BottomText
        {
            get => _bottomText.Text;
            set => _bottomText.Text = value;
        }

        /// <summary>
        /// Inflation comes first because BindControls looks up the views it creates. Camera start
        /// then needs _previewView for its surface provider.
        /// </summary>
        private void Init()
        {
            Inflate(Context, Resource.Layout.QrCodePreview_Layout, this);

            BindControls();
            StartCameraScanning();
        }

        private void BindControls()
        {
            _previewView = FindViewById<PreviewView>(Resource.Id.previewView);
            // Performance mode lets the preview use a SurfaceView where the device allows it.
            _previewView.SetImplementationMode(PreviewView.ImplementationMode.Performance);
            _zoomInfo = FindViewById<TextView>(Resource.Id.zoomInfo);
            _topText = FindViewById<TextView>(Resource.Id.topText);
            _bottomText = FindViewById<TextView>(Resource.Id.bottomText);
            _flashlight = FindViewById<ImageView>(Resource.Id.flashlight);
            _flashlight.Click += OnFlashlightClick;
        }

        /// <summary>
        /// The executor is created before the provider is requested because BuildImageAnalyzer,
        /// which runs later from the listener, hands it to the analyzer. The listener runs on the
        /// main executor because use cases are bound on the main thread.
        /// </summary>
        private void StartCameraScanning()
        {
            _cameraExecutor = Executors.NewSingleThreadExecutor();

            var cameraProviderFuture = ProcessCameraProvider.GetInstance(Context);
            cameraProviderFuture.AddListener(new Java.Lang.Runnable(() => OnStartCameraScanning(cameraProviderFuture)),
                ContextCompat.GetMainExecutor(Context));
        }

        /// <summary>
        /// Runs once the provider future completes, then builds the use cases and binds them. A
        /// missing camera throws from GetCameraSelector, outside the try block in
        /// BindCameraToLifecycle.
        /// </summary>
        private void OnStartCameraScanning(IFuture cameraProviderFuture)
        {
            var preview = BuildPreview();
            var cameraProvider = GetCameraProvider(cameraProviderFuture);
            var cameraSelector = GetCameraSelector(cameraProvider);
            var imageCapture = BuildImageCapture();
            var imageAnalyzer = BuildImageAnalyzer();
            BindCameraToLifecycle(cameraProvider, cameraSelector, preview, imageCapture, imageAnalyzer);
        }

        private Preview BuildPreview()
        {
            var preview = new Preview.Builder().Build();
            preview.SetSurfaceProvider(_previewView.SurfaceProvider);
            return preview;
        }

        private static ProcessCameraProvider GetCameraProvider(IFuture cameraProviderFuture)
        {
            // Get would block, but the future is already complete because this runs from its
            // listener.
            return (ProcessCameraProvider)cameraProviderFuture.Get();
        }

        private static CameraSelector GetCameraSelector(ProcessCameraProvider cameraProvider)
        {
            // Prefers the back camera, falls back to the front one, and throws when neither
            // exists.
            if (cameraProvider.HasCamera(CameraSelector.DefaultBackCamera)) {
                return CameraSelector.DefaultBackCamera;
            }
            if (cameraProvider.HasCamera(CameraSelector.DefaultFrontCamera)) {
                return CameraSelector.DefaultFrontCamera;
            }
            throw new Exception("Camera not found");
        }

        private static ImageCapture BuildImageCapture()
        {
            return new ImageCapture.Builder().Build();
        }

        private ImageAnalysis BuildImageAnalyzer()
        {
            // Asks for 1920x1080 frames and keeps only the latest one. While ML Kit is still
            // working on a frame, newer frames replace each other instead of queueing.
            var imageAnalyzer = new ImageAnalysis.Builder()
                .SetTargetResolution(new Size(1920, 1080))
                .SetBackpressureStrategy(ImageAnalysis.StrategyKeepOnlyLatest)
                .Build();
            // Local flag captured by the callback, so only the first successful scan reaches
            // OnBarcodeScanned. Shutting down the executor stops new analysis tasks from being
            // accepted, and any result that still arrives afterwards is ignored.
            bool barcodeWasCaptured = false;
            imageAnalyzer.SetAnalyzer(_cameraExecutor, _analyzer = new LuminosityAnalyzer(barcodes =>
            {
                if (barcodeWasCaptured) return;
                _cameraExecutor.Shutdown();
                barcodeWasCaptured = true;
                // If one frame decodes two codes, only the first entry of the list is raised.
                OnBarcodeScanned(barcodes.First());
            }));
            return imageAnalyzer;
        }

        private void BindCameraToLifecycle(ProcessCameraProvider cameraProvider, CameraSelector cameraSelector, Preview preview, ImageCapture imageCapture, ImageAnalysis imageAnalyzer)
        {
            try
            {
                // Removes every use case bound to this provider before these three are bound.
                cameraProvider.UnbindAll();
                // The context must be MainActivity, which serves as the lifecycle owner. Any other
                // context makes the cast throw, and the catch below turns that into a log entry
                // and a toast.
                var activity = (MainActivity) Context;
                _camera = cameraProvider.BindToLifecycle(activity, cameraSelector,
                    preview, imageCapture, imageAnalyzer);
                // Kept so that Dispose unbinds these use cases, and only these.
                _cameraProvider = cameraProvider;
                _useCases = new UseCase[] { preview, imageCapture, imageAnalyzer };
                // Starts at 0.2 on the linear zoom scale, where 0 is the minimum zoom and 1 the
                // maximum.
                _camera.CameraControl.SetLinearZoom(0.2f);
                // Hides the torch button when the selected camera has no flash unit.
                _flashlight.Visibility = _camera.CameraInfo.HasFlashUnit ? ViewStates.Visible : ViewStates.Gone;
                // Pinch zoom: touches on the preview go to the detector, which calls
                // ScaleGestureListener with the bound camera.
                _scaleGestureDetector = new ScaleGestureDetector(Context, new ScaleGestureListener(_camera));
                _previewView.SetOnTouchListener(new OnTouchListener(_scaleGestureDetector));
                // Reapplies the stored torch state each time the activity starts again, until Dispose
                // removes it.
                _lifecycle = activity.Lifecycle;
                _lifecycle.AddObserver(_lifecycleObserver = new ActivityLifecycleObserver(this));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Use case binding failed");
                Toast.MakeText(Context, "Use case binding failed: " + ex.Message, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Bridges the activity's ON_START event to UpdateFlashlight through the Export and
        /// lifecycle event attributes, so the stored torch state is applied again.
        /// </summary>
        private class ActivityLifecycleObserver : Java.Lang.Object, ILifecycleObserver
        {
            private readonly AndroidQrCodePreview _that;

            public ActivityLifecycleObserver(AndroidQrCodePreview that)
            {
                _that = that;
            }

            [Java.Interop.Export]
            [AndroidX.Lifecycle.Lifecycle.Event.OnStart]
            [UsedImplicitly]
            public void OnStart()
            {
                _that.UpdateFlashlight();
            }
        }

        private class OnTouchListener : Java.Lang.Object, View.IOnTouchListener
        {
            private readonly ScaleGestureDetector _scaleGestureDetector;

            public OnTouchListener(ScaleGestureDetector scaleGestureDetector)
            {
                _scaleGestureDetector = scaleGestureDetector;
            }

            /// <summary>
            /// Passes every touch to the scale detector and returns true so the preview keeps
            /// receiving the rest of the gesture.
            /// </summary>
            public bool OnTouch(View v, MotionEvent e)
            {
                _scaleGestureDetector.OnTouchEvent(e);
                return true;
            }
        }

        private class ScaleGestureListener : Java.Lang.Object, ScaleGestureDetector.IOnScaleGestureListener
        {
            private readonly ICamera _camera;

            public ScaleGestureListener(ICamera camera)
            {
                _camera = camera;
            }

            public bool OnScale(ScaleGestureDetector detector)
            {
                // Multiplies the current zoom ratio by the pinch factor. For example, a ratio of
                // 2.0 and a factor of 1.1 give 2.2.
                var scale = _camera.CameraInfo.ZoomState.Value.JavaCast<IZoomState>().ZoomRatio * detector.ScaleFactor;
                _camera.CameraControl.SetZoomRatio(scale);
                return true;
            }

            public bool OnScaleBegin(ScaleGestureDetector detector)
            {
                // Returning true lets the detector go on to deliver OnScale calls for this
                // gesture.
                return true;
            }

            public void OnScaleEnd(ScaleGestureDetector detector)
            {
            }
        }

        private void OnFlashlightClick(object sender, EventArgs e)
        {
            _isFlashlightTurnedOn = !_isFlashlightTurnedOn;
            UpdateFlashlight();
        }

        private void UpdateFlashlight()
        {
            // Shows flashlight_off while the stored state is on and flashlight_on otherwise. The
            // icon changes even when no camera is bound.
            _flashlight.SetImageResource(
                _isFlashlightTurnedOn ? Resource.Drawable.flashlight_off : Resource.Drawable.flashlight_on);
            // _camera is null before binding and after Dispose. The torch request is skipped then,
            // but the stored state stays for the next OnStart.
            if (_camera?.CameraInfo.HasFlashUnit ?? false)
            {
                _camera.CameraControl.EnableTorch(_isFlashlightTurnedOn);
            }
        }

        /// <summary>
        /// Turns the torch off, drops the camera, its use cases and the activity's observer, stops
        /// the analysis thread and closes the scanner client.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Runs on every Dispose call, after the base, whether disposing or finalizing.
            if (_camera?.CameraInfo.HasFlashUnit ?? false)
            {
                _camera.CameraControl.EnableTorch(false);
            }
            _camera = null;
            _cameraProvider?.Unbind(_useCases);
            _lifecycle?.RemoveObserver(_lifecycleObserver);
            // Also runs when a scan has already shut the executor down; a repeated shutdown has no
            // further effect.
            _cameraExecutor.Shutdown();
            _analyzer?.Close();
        }
    }

    /// <summary>
    /// Runs ML Kit QR detection on each frame with one scanner client, closed by Close. The callback
    /// receives every decoded raw value, but only when at least one code was found.
    /// </summary>
    public class LuminosityAnalyzer : Java.Lang.Object, ImageAnalysis.IAnalyzer
    {
        private static readonly ILogger Log = Logs.Get<LuminosityAnalyzer>();
        private readonly Action<List<string>> _lumaListener;
        /// <summary>
        /// Limited to the QR format, so other barcode types in the frame are not reported.
        /// </summary>
        private readonly IBarcodeScanner _scanner = BarcodeScanning.GetClient(new BarcodeScannerOptions.Builder()
            .SetBarcodeFormats(Barcode.FormatQrCode)
            .Build());

        public LuminosityAnalyzer(Action<List<string>> callback)
        {
            _lumaListener = callback;
        }

        public void Close() => _scanner.Close();

        public void Analyze(IImageProxy image)
        {
            // Passes the frame's rotation so that ML Kit reads the image upright.
            var inputImage = InputImage.FromMediaImage(image.Image, image.ImageInfo.RotationDegrees);
            // The frame is closed in the complete listener, which runs on success and on failure
            // alike, so CameraX can deliver the next frame. Closing it earlier would free the
            // image while ML Kit may still be reading it.
            _scanner.Process(inputImage)
                .AddOnSuccessListener(new OnSuccessListener(_lumaListener))
                .AddOnCompleteListener(new OnCompleteListener(image));
        }

        private class OnSuccessListener : Java.Lang.Object, IOnSuccessListener
        {
            private readonly Action<List<string>> _lumaListener;

            public OnSuccessListener(Action<List<string>> lumaListener)
            {
                _lumaListener = lumaListener;
            }

            public void OnSuccess(Java.Lang.Object result)
            {
                var barcodes = result.JavaCast<Android.Runtime.JavaList<Barcode>>();
                List<string> barcodeValues = new List<string>();
                foreach(var barcode in barcodes)
                {
                    var rawValue = barcode.RawValue;
                    barcodeValues.Add(rawValue);
                    Log.Debug("Распознанный ШК=" + rawValue);
                }

                // A frame without codes yields an empty list and the callback is skipped, so the
                // caller never gets an empty list and its First call cannot throw.
                if (barcodes.Count > 0)
                {
                    _lumaListener(barcodeValues);
                }
            }
        }

        private class OnCompleteListener : Java.Lang.Object, IOnCompleteListener
        {
            private readonly IImageProxy _image;

            public OnCompleteListener(IImageProxy image)
            {
                _image = image;
            }

            public void OnComplete(Android.Gms.Tasks.Task task)
            {
                // Releases the frame after every detection attempt, whatever its outcome.
                _image.Close();
            }
        }
    }
}
