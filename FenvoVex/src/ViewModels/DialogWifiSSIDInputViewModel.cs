/*
 * Collects a network SSID in a dialog and returns it trimmed. The "OK" button trims
 * HubNetworkSettings.SSID, checks it with ValidateProperty("SSID"), and goes back with "wifiSSID"
 * on success. Other buttons go back with no parameters.
 */
using System;
using System.Windows.Input;
using FenvoVex.Model;
using Prism.Navigation;
using Xamarin.Forms;

namespace FenvoVex.ViewModels
{
    public class DialogWifiSSIDInputViewModel : BaseViewModel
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

        public DialogWifiSSIDInputViewModel(INavigationService navigationService) : base(navigationService)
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
                    // Only the exact parameter "OK" submits; string == is case-sensitive, so "ok"
                    // goes back without a value.
                    if (obj.ToString() == "OK")
                    {
                        // Trimming before validating means " Home " is checked and sent as "Home".
                        HubNetworkSettings.SSID = HubNetworkSettings.SSID.Trim();

                        // A failed check skips navigation and keeps the dialog open.
                        if (HubNetworkSettings.ValidateProperty("SSID"))
                        {
                            var navParams = new NavigationParameters
                            {
                                { "wifiSSID", HubNetworkSettings.SSID }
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
