/*
 * Backs a connection-error dialog with retry, cancel and help actions. TryAgain and Cancel both go
 * back with no parameters, so the opening page receives the same result from either. NeedHelp
 * stays on the dialog and opens an external help page. Each action clears CanNavigate while it
 * runs, so repeat taps are ignored.
 */
namespace FenvoVex.ViewModels
{
    using FenvoVex.Common.Utils;
    using Prism.Navigation;
    using System;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class DialogHubBLEConnectionErrorViewModel: BaseViewModel
    {
        public ICommand TryAgainCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand NeedHelpCommand { get; set; }

        public DialogHubBLEConnectionErrorViewModel(INavigationService navigationService) : base(navigationService)
        {
            TryAgainCommand = new Command(ExecuteTryAgainCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
            NeedHelpCommand = new Command(ExecuteNeedHelpCommand);
        }

        async void ExecuteTryAgainCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // This navigation is identical to cancel: no parameters go back.
                    await NavigationService.GoBackAsync();
                }
                catch (Exception exp)
                {
                    Logger.LogException(exp, "ExecuteTryAgainCommand", this.GetType().ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// This method is synchronous, so the guard covers only the OpenUri call. That call hands
        /// the address to the platform without leaving the dialog, and any error is logged.
        /// </summary>
        void ExecuteNeedHelpCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    Device.OpenUri(new Uri("https://www.heater-maker.example/iot/Help"));
                }
                catch (Exception exp)
                {
                    Logger.LogException(exp, "ExecuteNeedHelpCommand", this.GetType().ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        async void ExecuteCancelCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception exp)
                {
                    Logger.LogException(exp, "ExecuteCancelCommand", this.GetType().ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
