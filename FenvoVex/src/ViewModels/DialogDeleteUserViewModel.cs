/*
 * Backs a confirmation dialog for removing a user's access to a hub. The opening page passes the
 * HubUser under "hubUser", and a localized detail sentence is built from it. Confirming returns
 * "removeUser" = true, and cancelling returns no parameters, so the presence of that key is the
 * only sign of confirmation. Each command clears CanNavigate until its navigation finishes, which
 * ignores repeat taps, and logs any navigation failure.
 */
namespace FenvoVex.ViewModels
{
    using FenvoVex.Model;
    using Prism.Navigation;
    using FenvoVex.Common.Utils;
    using System;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class DialogDeleteUserViewModel : BaseViewModel
    {
        HubUser _HubUser;
        string _DetailText;
        public ICommand CancelCommand { get; set; }
        public ICommand RemoveAccessCommand { get; set; }

        public HubUser HubUser
        {
            get => _HubUser;
            set => SetProperty(ref _HubUser, value);
        }

        public string DetailText
        {
            get => _DetailText;
            set => SetProperty(ref _DetailText, value);
        }

        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="navigationService"></param>
        public DialogDeleteUserViewModel(INavigationService navigationService) : base(navigationService)
        {
            CancelCommand = new Command(ExecuteCancelCommand);
            RemoveAccessCommand = new Command(ExecuteRemoveAccessCommand);
        }

        /// <summary>
        /// Navigating to
        /// </summary>
        /// <param name="parameters"></param>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                // Without this key, HubUser and DetailText stay null.
                if (parameters.ContainsKey("hubUser"))
                {
                    HubUser = parameters.GetValue<HubUser>("hubUser");
                    // This fills the localized RemoveHubAccessDetail template: placeholder {0}
                    // receives the user's full name and {1} the hub's friendly name. If the
                    // template asks for more than two arguments, String.Format throws, the
                    // exception is logged and DetailText stays unset.
                    DetailText = String.Format(FenvoVex.Resx.LanguageResources.RemoveHubAccessDetail, HubUser.FullName, HubUser.HubFriendlyName);
                }
            }
            catch (Exception exp)
            {
                Logger.LogException(exp, "OnNavigatingTo", this.GetType().ToString(), "");
            }
        }

        /// <summary>
        /// Cancel
        /// </summary>
        /// <param name="obj"></param>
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

        /// <summary>
        /// Remove User access
        /// </summary>
        /// <param name="obj"></param>
        async void ExecuteRemoveAccessCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var navigationParams = new NavigationParameters();
                    // Of the two commands, only this one returns a parameter, and its value is
                    // always true.
                    navigationParams.Add("removeUser", true);
                    await NavigationService.GoBackAsync(navigationParams);
                }
                catch (Exception exp)
                {
                    Logger.LogException(exp, "ExecuteRemoveAccessCommand", this.GetType().ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
