/*
 * Backs the dialog shown when an appliance cannot be reached, with four commands. Try again and
 * cancel both go back one page, go to hub clears all popups and resets navigation to the hubs tab
 * of the main page, and help opens an external help page. Each handler runs only while the base
 * CanNavigate flag is true, clears it for the duration and restores it in finally, so a second tap
 * during navigation is ignored. Exceptions are logged and not rethrown.
 */
using System;
using System.Windows.Input;
using FenvoVex.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;

namespace FenvoVex.ViewModels
{
    public class DialogApplianceConnectionErrorViewModel : BaseViewModel
    {
        #region Command Properties
        public ICommand TryAgainCommand { get; set; }
        public ICommand GoToHubPageCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand HelpCommand { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// The commands are created once here with no CanExecute check; the CanNavigate guard
        /// inside each handler stops overlapping runs instead.
        /// </summary>
        public DialogApplianceConnectionErrorViewModel(INavigationService navigationService) : base(navigationService)
        {
            TryAgainCommand = new Command(ExecuteTryAgainCommand);
            GoToHubPageCommand = new Command(ExecuteGoToHubPageCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
            HelpCommand = new Command(ExecuteHelpCommand);
        }
        #endregion

        private async void ExecuteGoToHubPageCommand(object obj)
        {
            if (this.CanNavigate)
            {
                this.CanNavigate = false;
                try
                {
                    // Popups are cleared first so that none stays open above the page reached by
                    // the next call.
                    await Prism.Navigation.PopupExtensions.ClearPopupStackAsync(NavigationService);
                    // The leading slash makes this an absolute Prism navigation that replaces the
                    // navigation stack, and selectedTab picks the hubs tab of the main page.
                    await NavigationService.NavigateAsync("/NavigationPage/MainPage?selectedTab=HubsPage");
                }
                catch (Exception e)
                {
                    Logger.LogException(e, "ExecuteGoToHubPageCommand", this.GetType().ToString());

                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Goes back with no parameters, the same navigation as CancelCommand; what happens next is
        /// left to the page it returns to.
        /// </summary>
        private async void ExecuteTryAgainCommand(object obj)
        {
            if (this.CanNavigate)
            {
                this.CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception e)
                {
                    Logger.LogException(e, "ExecuteTryAgainCommand", this.GetType().ToString());
                 }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Not async, so CanNavigate is set back as soon as the call to open the browser returns.
        /// </summary>
        private void ExecuteHelpCommand(object obj)
        {
            if (this.CanNavigate)
            {
                this.CanNavigate = false;
                try
                {
                    Device.OpenUri(new Uri("https://www.help.example/iot/AddApplianceCommunicationErrorHelp"));
                }
                catch (Exception e)
                {
                    Logger.LogException(e, "ExecuteHelpCommand", this.GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteCancelCommand(object obj)
        {
            if (this.CanNavigate)
            {
                this.CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception e)
                {
                    Logger.LogException(e, "ExecuteCancelCommand", this.GetType().ToString());

                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }



    }
}
