/*
 * Asks the user to confirm handing hub ownership to another user and reports the answer back.
 * OnNavigatingTo takes the HubUser passed in and builds DetailText from it. TransferOwnership goes
 * back with "transferOwnership" set to true, while Cancel goes back with no parameters. Both
 * commands clear CanNavigate while awaiting, restore it in finally, and log errors instead of
 * rethrowing them.
 */
using System;
using System.Windows.Input;
using FenvoVex.Common.Utils;
using FenvoVex.Model;
using FenvoVex.Resx;
using Prism.Navigation;
using Xamarin.Forms;

namespace FenvoVex.ViewModels
{
    public class DialogTransferOwnershipViewModel : BaseViewModel
    {
        public ICommand CancelCommand { get; set; }
        public ICommand TransferOwnershipCommand { get; set; }

        private HubUser _HubUser;
        public HubUser HubUser
        {
            get { return _HubUser; }
            set { SetProperty(ref _HubUser, value); }
        }

        private string _DetailText;
        public string DetailText
        {
            get { return _DetailText; }
            set { SetProperty(ref _DetailText, value); }
        }

        public DialogTransferOwnershipViewModel(INavigationService navigationService) : base(navigationService)
        {
            CancelCommand = new Command(ExecuteCancelCommand);
            TransferOwnershipCommand = new Command(ExecuteTransferOwnershipCommand);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                // Without "hubUser", HubUser and DetailText keep their previous values, which
                // start out null.
                if (parameters.ContainsKey("hubUser"))
                {
                    HubUser = parameters.GetValue<HubUser>("hubUser");
                    // FullName and HubFriendlyName fill the resource's format string as arguments
                    // 0 and 1; a null HubUser throws here, and the exception is caught and logged
                    // below.
                    DetailText = String.Format(LanguageResources.TransferOwnershipDetail, HubUser.FullName, HubUser.HubFriendlyName);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatingTo", this.GetType().ToString());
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
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteCancelCommand", this.GetType().ToString());
                }
                finally
                {
                    // Restored even when going back fails, so a later tap is handled.
                    CanNavigate = true;
                }
            }
        }
        async void ExecuteTransferOwnershipCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Only this path adds the flag, so the key's presence alone shows that the
                    // user confirmed.
                    var navParams = new NavigationParameters
                    {
                        { "transferOwnership", true }
                    };
                    await NavigationService.GoBackAsync(navParams);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteTransferOwnershipCommand", this.GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
