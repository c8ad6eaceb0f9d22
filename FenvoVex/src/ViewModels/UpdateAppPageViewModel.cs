/*
 * Backs a page whose single button opens the app store through OpenAppStoreHelper, using the
 * shared CanNavigate flag so only one launch runs at a time.
 */
using FenvoVex.PartialMethods;
using FenvoVex.Services.Interfaces;
using System;
using System.Windows.Input;
using FenvoVex.Common.Util;
using Microsoft.Maui.Controls;

namespace FenvoVex.ViewModels;

public class UpdateAppPageViewModel : BaseViewModel
{
    private ICommand _buttonCommand;

    /// <inheritdoc />
    public UpdateAppPageViewModel(INavigationService navigationService, IPopupService popupService) : base(
        navigationService, popupService)
    {
        ButtonCommand = new Command(ExecuteButtonCommand);
    }


    /// <summary>
    /// The property for the ICommand used by the update app button
    /// </summary>
    public ICommand ButtonCommand
    {
        get => _buttonCommand;
        set
        {
            // Assigning the same command instance raises no PropertyChanged.
            if (Equals(_buttonCommand, value)) return;
            _buttonCommand = value;
            OnPropertyChanged();
        }
    }

    private async void ExecuteButtonCommand(object obj)
    {
        Logger.LogEvent("User has pressed the update app button.", this);

        if (CanNavigate)
        {
            // Cleared before the await, so taps arriving while the store is opening are ignored.
            CanNavigate = false;

            try
            {
                await OpenAppStoreHelper.Launch();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                // Restored even when the launch throws, which is logged above, so the button keeps
                // working afterwards.
                CanNavigate = true;
            }
        }
    }
}
