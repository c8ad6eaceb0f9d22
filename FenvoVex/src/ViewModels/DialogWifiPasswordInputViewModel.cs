/*
 * Collects a network password in a dialog and returns it trimmed. HubNetworkSettings holds the
 * bound input. The "Connect" button trims the password, validates it, and goes back with
 * "wifiPassword" only if validation passes. Any other button goes back with no parameters.
 */
using System;
using System.Windows.Input;
using FenvoVex.Model;
using Prism.Navigation;
using Xamarin.Forms;

namespace FenvoVex.ViewModels
{
    public class DialogWifiPasswordInputViewModel : BaseViewModel
    {
        public ICommand ButtonTappedCommand { get; set; }

        public HubNetworkSettings HubNetworkSettings
        {
            get { return _HubNetworkSettings; }
            set { SetProperty(ref _HubNetworkSettings, value); }
        }

        /// <summary>
        /// Created here so the command has an object to read until the setter replaces it.
        /// </summary>
        private HubNetworkSettings _HubNetworkSettings = new HubNetworkSettings();

        public DialogWifiPasswordInputViewModel(INavigationService navigationService) : base(navigationService)
        {
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
        }

        async void ExecuteButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The button's command parameter decides the action, and any text other than
                    // "Connect" is treated as a cancel.
                    if (obj.ToString() == "Connect")
                    {
                        // Trimming first means surrounding spaces are neither validated nor
                        // returned.
                        HubNetworkSettings.WifiPassword = HubNetworkSettings.WifiPassword.Trim();

                        // When validation fails nothing navigates, so the dialog stays open for
                        // another try.
                        if (HubNetworkSettings.ValidateProperty("WifiPassword"))
                        {
                            var navParams = new NavigationParameters
                            {
                                { "wifiPassword", HubNetworkSettings.WifiPassword }
                            };
                            await NavigationService.GoBackAsync(navParams);
                        }

                    }
                    else
                    {
                        await NavigationService.GoBackAsync();
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
