/*
 * Backs the appliance connection-error popup, which offers six choices: try again, go to the hubs
 * page, cancel, help, skip to advanced LAN and change connection mode. Each choice is a command
 * whose handler logs the button press and passes its own EApplianceConnectionErrorResultCode to
 * ClosePopupAction. The six handlers follow the same pattern and share the CanNavigate flag, so
 * while one callback is still pending, further presses are ignored. Exceptions thrown by the
 * callback are logged, and the flag is then reset.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace FenvoVex.ViewModels.Dialogs;

public class DialogApplianceConnectionErrorViewModel : ObservableObject
{
    /// <summary>
    /// Callback that receives the user's choice; each command passes exactly one result code to it.
    /// </summary>
    public Func<EApplianceConnectionErrorResultCode, Task> ClosePopupAction;
    
    private ICommand _tryAgainCommand;
    private ICommand _goToHubPageCommand;
    private ICommand _cancelCommand;
    private ICommand _helpCommand;
    private ICommand _skipToAdvancedLanCommand;
    private ICommand _changeConnectionModeCommand;
    
    /// <summary>
    /// Shared re-entry guard for all six handlers. It starts true, is set false while a callback is
    /// awaited and is restored in finally, so a second tap during a pending close does nothing.
    /// </summary>
    private bool _canNavigate = true;

    public DialogApplianceConnectionErrorViewModel()
    {
        // The commands have no CanExecute predicate, so every press reaches its handler, and
        // blocking takes place inside through CanNavigate.
        TryAgainCommand = new Command(ExecuteTryAgainCommand);
        GoToHubPageCommand = new Command(ExecuteGoToHubPageCommand);
        CancelCommand = new Command(ExecuteCancelCommand);
        HelpCommand = new Command(ExecuteHelpCommand);
        SkipToAdvancedLanCommand = new Command(ExecuteSkipToAdvancedLanCommand);
        ChangeConnectionModeCommand = new Command(ExecuteChangeConnectionModeCommand);
    }

    #region Commands

    public ICommand TryAgainCommand
    {
        get => _tryAgainCommand;
        set => SetProperty(ref _tryAgainCommand, value);
    }
    
    public ICommand GoToHubPageCommand
    {
        get => _goToHubPageCommand;
        set => SetProperty(ref _goToHubPageCommand, value);
    }
    
    public ICommand CancelCommand
    {
        get => _cancelCommand;
        set => SetProperty(ref _cancelCommand, value);
    }
    
    public ICommand HelpCommand
    {
        get => _helpCommand;
        set => SetProperty(ref _helpCommand, value);
    }
    
    public ICommand SkipToAdvancedLanCommand
    {
        get => _skipToAdvancedLanCommand;
        set => SetProperty(ref _skipToAdvancedLanCommand, value);
    }
    
    public ICommand ChangeConnectionModeCommand
    {
        get => _changeConnectionModeCommand;
        set => SetProperty(ref _changeConnectionModeCommand, value);
    }

    #endregion
    
    /// <summary>
    /// Raises property-changed notifications through SetProperty, so bindings observe the lock
    /// state as it changes.
    /// </summary>
    public bool CanNavigate
    {
        get => _canNavigate;
        set => SetProperty(ref _canNavigate, value);
    }

    /// <summary>
    /// The handler is async void, so nothing awaits it; the catch block is where callback
    /// exceptions end up, and they are only logged.
    /// </summary>
    private async void ExecuteGoToHubPageCommand(object obj)
    {
        Logger.LogEvent("User has pressed the Check The Hub Connection button", this);

        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // Closes with GoToHubsPage; the finally block unlocks the other commands whether
                // or not this throws.
                await ClosePopupAction?.Invoke(EApplianceConnectionErrorResultCode.GoToHubsPage);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    private async void ExecuteTryAgainCommand(object obj)
    {
        Logger.LogEvent("User has pressed the try again button", this);

        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // Same guarded pattern as above, passing TryAgain.
                await ClosePopupAction?.Invoke(EApplianceConnectionErrorResultCode.TryAgain);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    private async void ExecuteHelpCommand(object obj)
    {
        Logger.LogEvent("User has pressed the help button.", this);

        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // Same guarded pattern, passing Help.
                await ClosePopupAction?.Invoke(EApplianceConnectionErrorResultCode.Help);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    private async void ExecuteCancelCommand(object obj)
    {
        Logger.LogEvent("User has pressed the cancel button.", this);

        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // The cancel handler is the only one that logs a second event before invoking the
                // callback.
                Logger.LogEvent("Navigating back from DialogApplianceConnectionErrorViewModel", this);
                    
                // Passes Cancel; the exception and unlock handling match the other handlers.
                await ClosePopupAction?.Invoke(EApplianceConnectionErrorResultCode.Cancel);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    private async void ExecuteSkipToAdvancedLanCommand(object obj)
    {
        Logger.LogEvent("User has pressed the skip to advanced lan button.", this);

        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // Same guarded pattern, passing SkipToAdvancedLan.
                await ClosePopupAction?.Invoke(EApplianceConnectionErrorResultCode.SkipToAdvancedLan);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }
    
    private async void ExecuteChangeConnectionModeCommand(object obj)
    {
        Logger.LogEvent("User has pressed the change connection button.", this);

        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // Same guarded pattern, passing ChangeConnectionMode; CanNavigate returns to true
                // in finally.
                await ClosePopupAction?.Invoke(EApplianceConnectionErrorResultCode.ChangeConnectionMode);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }
}
