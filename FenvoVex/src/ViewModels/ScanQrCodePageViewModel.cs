/*
 * Runs a QR scanning page: camera barcode events arrive through ScanCommand, and the text of the
 * first decoded result is sent back to the previous page under the "qr_code" key. The refocus and
 * torch buttons call actions that the view assigns to RefocusScanningAction and ToggleTorchAction;
 * the view model only holds and invokes them. CanNavigate works as a shared busy flag, so back,
 * refocus and torch presses do not overlap. ApplyQueryAttributes re-arms scanning each time the
 * page receives navigation parameters.
 */
using System.Windows.Input;
using FenvoVex.Common.Util;
using Microsoft.Maui.Controls;
using FenvoVex.Services.Interfaces;
using Camera.MAUI.ZXingHelper;
using FenvoVex.PartialMethods;

namespace FenvoVex.ViewModels;

public class ScanQrCodePageViewModel : BaseViewModel
{
    private ICommand _scanCommand;
    /// <summary>
    /// Set once a scan starts navigating back and blocks every later scan. It is cleared if that
    /// navigation fails or when ApplyQueryAttributes runs.
    /// </summary>
    private bool _isReturningScan;

    public ScanQrCodePageViewModel(INavigationService navigationService, IPopupService popupService) : base(navigationService, popupService)
    {
        this.RefocusCommand = new Command(ExecuteRefocusCommand);
        this.ToggleTorchCommand = new Command(ExecuteToggleTorchCommand);
        // Torch availability is read only once, when the view model is built.
        this.HasTorch = DeviceConfiguration.HasTorch();
    }

    private ICommand _refocusCommand;
    public ICommand RefocusCommand
    {
        get => _refocusCommand;
        set
        {
            if (Equals(_refocusCommand, value)) return;
            _refocusCommand = value;
            OnPropertyChanged();
        }
    }
    private ICommand _toggleTorchCommand;
    public ICommand ToggleTorchCommand
    {
        get => _toggleTorchCommand;
        set
        {
            if (Equals(_toggleTorchCommand, value)) return;
            _toggleTorchCommand = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Assigned by the view. While it is null, a refocus press still logs but does nothing else.
    /// </summary>
    private Action _refocusScanningAction;
    public Action RefocusScanningAction
    {
        get => _refocusScanningAction;
        set
        {
            if (Equals(_refocusScanningAction, value)) return;
            _refocusScanningAction = value;
            OnPropertyChanged();
        }
    }

    private Action _toggleTorchAction;
    public Action ToggleTorchAction
    {
        get => _toggleTorchAction;
        set
        {
            if (Equals(_toggleTorchAction, value)) return;
            _toggleTorchAction = value;
            OnPropertyChanged();
        }
    }

    private bool _hasTorch;
    public bool HasTorch
    {
        get => _hasTorch;
        set
        {
            if (_hasTorch == value) return;
            _hasTorch = value;
            OnPropertyChanged();
        }
    }

    #region [ Command  implementations ]

    public ICommand ScanCommand => _scanCommand ??= new Command<BarcodeEventArgs>(ExecuteScanCommand, CanExecuteScanCommand);

    public bool CanExecuteScanCommand(BarcodeEventArgs obj) => true;

    public async void ExecuteScanCommand(BarcodeEventArgs obj)
    {
        // Needs non-null arguments with at least one result. Only Result[0] is used, so if one
        // frame decodes two codes, the second is dropped.
        if (obj != null && obj.Result.Any() && !_isReturningScan)
        {
            // Scans arriving before navigation completes are ignored once the first one starts
            // returning.
            _isReturningScan = true;
            try
            {
                await NavigationService.GoBackAsync(new Dictionary<string, object>
                {
                    { "qr_code", obj.Result[0].Text }
                });
            }
            catch
            {
                // Clearing the flag before rethrowing lets a later scan try again. Because the
                // method is async void, the exception is not returned to the command caller.
                _isReturningScan = false;
                throw;
            }
        }
    }

    #endregion

    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        CanNavigate = false;
        _isReturningScan = false;
    }

    /// <summary>
    /// The finally block sets CanNavigate back to true even if GoBackAsync throws, so the back
    /// button is not left disabled.
    /// </summary>
    public override async void ExecuteBackCommandAsync(object obj)
    {
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                Logger.LogEvent("User has pressed the back button", this);
                await NavigationService.GoBackAsync(null);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    private void ExecuteRefocusCommand(object obj)
    {
        if (this.CanNavigate)
        {
            this.CanNavigate = false;
            try
            {
                Logger.LogEvent("User pressed the refocus button ", this);
                this.RefocusScanningAction?.Invoke();
            }
            catch (Exception e)
            {
                // Exceptions from the view-supplied action are logged and swallowed here, unlike
                // the scan path, which rethrows.
                Logger.LogException(e, this);
            }
            finally
            {
                this.CanNavigate = true;
            }
           
        }
    }

    private void ExecuteToggleTorchCommand(object obj)
    {
        if (this.CanNavigate)
        {
            this.CanNavigate = false;
            try
            {
                // The press is logged only after the action returns without error, whereas refocus
                // logs before invoking.
                this.ToggleTorchAction?.Invoke();
                Logger.LogEvent("User has pressed torch button.", this);
            }
            catch (Exception e)
            {
                Logger.LogException(e, this);
            }
            finally
            {
                this.CanNavigate = true;
            }
          
        }
    }

}
