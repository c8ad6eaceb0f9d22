using Camera.MAUI;
using Camera.MAUI.ZXingHelper;
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

/// <summary>
/// Camera preview with QR detection; each detected code goes to the view model's ScanCommand.
/// </summary>
public partial class ScanQRCodePage : BaseContentPage
{
    public ScanQRCodePage(ScanQrCodePageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
        vm.RefocusScanningAction = () => cameraView.ForceAutoFocus();
        vm.ToggleTorchAction = () => cameraView.TorchEnabled = !cameraView.TorchEnabled;
    }

    private void CameraView_CamerasLoaded(object sender, EventArgs e)
    {
        if (cameraView.Cameras.Count > 0)
        {
            cameraView.Camera = cameraView.Cameras.First();
            Dispatcher.Dispatch(async () =>
            {
                await cameraView.StopCameraAsync();
                await cameraView.StartCameraAsync();
            });
        }
    }

    private void CameraView_BarcodeDetected(object sender, BarcodeEventArgs args)
    {
        Dispatcher.Dispatch(() =>
        {
            if (BindingContext is ScanQrCodePageViewModel vm && vm.ScanCommand.CanExecute(args))
            {
                vm.ScanCommand.Execute(args);
            }
        });
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _ = cameraView.StopCameraAsync();
    }
}
