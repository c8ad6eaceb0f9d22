/*
 * Exposes a single command that takes a schedule profile page back through the navigation service.
 * The constructor binds the command to BackToScheduleSettingsPage, which checks the inherited
 * CanNavigate flag, clears it, logs, awaits GoBackAsync, logs any exception, and restores the
 * flag.
 */
using FenvoVex.Common.Util;
using FenvoVex.Services.Interfaces;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;

namespace FenvoVex.ViewModels
{
    public class ScheduleProfilePageViewModel : BaseViewModel
    {
        #region Constructors

        public ScheduleProfilePageViewModel(INavigationService navigationService,
            IPopupService popupService) : base(navigationService, popupService)
        {
            NavigateBackToScheduleSettingsPageCommand = new Command(BackToScheduleSettingsPage);
        }
        //------------------------------------------------------------------------------

        #endregion //Constructors

        #region Commands

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand navigateBackToScheduleSettingsPageCommand;

        public ICommand NavigateBackToScheduleSettingsPageCommand
        {
            get => navigateBackToScheduleSettingsPageCommand;
            set
            {
                // Setting the same command instance again changes nothing and raises no change
                // notification.
                if (Equals(navigateBackToScheduleSettingsPageCommand, value))
                    return;
                navigateBackToScheduleSettingsPageCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NavigateBackToScheduleSettingsPageCommand)));
            }
        }
        #endregion //Commands

        #region Events Methods

        /// <summary>
        /// Because this is async void, exceptions cannot reach the caller, so the catch below is
        /// what keeps a failed navigation from going unhandled.
        /// </summary>
        private async void BackToScheduleSettingsPage(object obj)
        {
            if (CanNavigate)
            {
                // This is cleared before the await so that a second execution during navigation
                // finds it false and does nothing.
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("Navigating back from ScheduleProfilePageViewModel", this);
                    await NavigationService.GoBackAsync(null);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
                finally
                {
                    // This is restored in finally so that a thrown exception doesn't leave
                    // navigation blocked for good.
                    CanNavigate = true;
                }
            }
        }
        #endregion //Events Methods
    }
}
