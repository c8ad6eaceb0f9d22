/*
 * Confirmation popup for transferring hub ownership: ClosePopupAction receives true when the
 * transfer button is pressed and false on cancel. Both commands share CanNavigate as a guard,
 * which is cleared while the close is awaited and restored in finally, so taps that arrive during
 * that wait are ignored. HubUser appears here only in the transfer log line, and DetailText is
 * held for the view to bind to.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Input;
using FenvoVex.Common;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using Microsoft.Maui.Controls;

namespace FenvoVex.ViewModels.Dialogs;
public class DialogTransferOwnershipViewModel: ObservableObject
{
    public Func<bool?, Task> ClosePopupAction;

    public DialogTransferOwnershipViewModel()
    {
        CancelCommand = new Command(ExecuteCancelCommand);
        TransferOwnershipCommand = new Command(ExecuteTransferOwnershipCommand);
    }
    
    public ICommand CancelCommand
    {
        get => _CancelCommand;
        set
        {
            if (Equals(_CancelCommand, value))
                return;
            _CancelCommand = value;
            OnPropertyChanged();
        }
    }
    private ICommand _CancelCommand;

    public ICommand TransferOwnershipCommand
    {
        get => _TransferOwnershipCommand;
        set
        {
            if (Equals(_TransferOwnershipCommand, value))
                return;
            _TransferOwnershipCommand = value;
            OnPropertyChanged();
        }
    }
    private ICommand _TransferOwnershipCommand;
    
    public HubUser HubUser
    {
        get => _HubUser;
        set
        {
            if (Equals(_HubUser, value))
                return;
            _HubUser = value;
            OnPropertyChanged();
        }
    }
    private HubUser _HubUser;
    
    public string DetailText
    {
        get => _DetailText;
        set
        {
            if (string.Equals(_DetailText, value, StringComparison.Ordinal))
                return;
            _DetailText = value;
            OnPropertyChanged();
        }
    }
    private string _DetailText;
    
    
    /// <summary>
    /// Shared by both commands, so a press of either one blocks the other until its close
    /// completes.
    /// </summary>
    public bool CanNavigate
    {
        get => _CanNavigate;
        set
        {
            if (_CanNavigate == value) 
                return;
            
            _CanNavigate = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Starts true so the first press of either button is acted on.
    /// </summary>
    private bool _CanNavigate = true;
    
    private async void ExecuteCancelCommand(object obj)
    {
        Logger.LogEvent("User has pressed the cancel button.");
        if (CanNavigate)
        {
            // Cleared before the await so that a second tap during the close finds it false and
            // does nothing.
            CanNavigate = false;
            // Cancel will just close the dialog
    
            try
            {
                Logger.LogEvent($"Navigating back from {nameof(DialogApplianceConnectionErrorViewModel)}");
    
                await ClosePopupAction?.Invoke(false);
    
            }  catch (Exception ex)
            {
                Logger.LogException(ex);
            } finally
            {
                // Restored even when the close throws, so the buttons respond again afterwards.
                CanNavigate = true;
            }
        }
    }

    private async void ExecuteTransferOwnershipCommand(object obj)
    {
        // The null-conditional accesses let the log line be written even when no HubUser was set.
        Logger.LogEvent($"User has pressed the transfer ownership button. Hub Id: {HubUser?.HubId} User Id: {HubUser?.UserId}");
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                await ClosePopupAction?.Invoke(true);

            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            } finally
            {
                CanNavigate = true;
            }
        }
    }
}
