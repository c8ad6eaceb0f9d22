/*
 * Backs an error dialog with three exits. ChangeConnectionMode returns "changeConnectionMode" =
 * true, SkipToAdvancedLan returns "skipToAdvancedLan" = true, and Cancel returns with no
 * parameters. The opening page tells the choices apart by which key is present. Every command
 * clears CanNavigate until its navigation completes and logs navigation errors.
 */
namespace FenvoVex.ViewModels
{
    using FenvoVex.Common.Utils;
    using Prism.Navigation;
    using System;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class DialogErrorSimpleLanViewModel : BaseViewModel
    {
        public ICommand ChangeConnectionModeCommand { get; set; }
        public ICommand SkipToAdvancedLanCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        
        public DialogErrorSimpleLanViewModel(INavigationService navigationService) : base(navigationService)
        {
            ChangeConnectionModeCommand = new Command(ExecuteChangeConnectionModeCommand);
            SkipToAdvancedLanCommand = new Command(ExecuteSkipToAdvancedLanCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
        }

        async void ExecuteChangeConnectionModeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var navigationParams = new NavigationParameters();
                    // This command is the only source of "changeConnectionMode", and its value is
                    // always true.
                    navigationParams.Add("changeConnectionMode", true);
                    await NavigationService.GoBackAsync(navigationParams);
                }
                catch (Exception exp)
                {
                    Logger.LogException(exp, "ExecuteChangeConnectionModeCommand", this.GetType().ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        async void ExecuteSkipToAdvancedLanCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var navigationParams = new NavigationParameters();
                    // This command is the only source of "skipToAdvancedLan", again always true.
                    navigationParams.Add("skipToAdvancedLan", true);
                    await NavigationService.GoBackAsync(navigationParams);
                }
                catch (Exception exp)
                {
                    Logger.LogException(exp, "ExecuteSkipToAdvancedLanCommand", this.GetType().ToString(), "");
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
                    // No parameters are returned, so neither key is present in the result.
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
