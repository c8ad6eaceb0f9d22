/*
 * Shows a hub's choice screen: add a zone, add an appliance, open a help page in the browser, or
 * cancel. ApplyQueryAttributes takes the hub id from the "hubId" navigation parameter and keeps it
 * in a private property. The zone and appliance commands forward it unchanged in a new "hubId"
 * parameter to their relative routes. Each command logs the press, then uses the inherited
 * CanNavigate flag to ignore further taps until it finishes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Xaml;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;

namespace FenvoVex.ViewModels
{
    public class AddZoneApplianceViewModel : BaseViewModel
    {
        private readonly DialogMessages _dialogMessages;
        private ICommand _NeedHelpCommand;
        private ICommand _CloseCommand;
        private ICommand _SelectZoneCommand;
        private ICommand _SelectApplianceCommand;
        /// <summary>
        /// Stays null if no "hubId" parameter arrives; the commands then log and forward null.
        /// </summary>
        private string _HubId;

        public AddZoneApplianceViewModel(INavigationService navigationService, IPopupService popupService, DialogMessages dialogMessages) : base(navigationService, popupService)
        {
            _dialogMessages = dialogMessages;
            NeedHelpCommand = new Command(ExecuteNeedHelpCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
            SelectZoneCommand = new Command(ExecuteSelectZoneCommand);
            SelectApplianceCommand = new Command(ExecuteSelectApplianceCommand);
        }

        public ICommand NeedHelpCommand
        {
            get => _NeedHelpCommand;
            set
            {
                if (Equals(_NeedHelpCommand, value)) return;
                _NeedHelpCommand = value;
                OnPropertyChanged(nameof(NeedHelpCommand));
            }
        }

        public ICommand CloseCommand
        {
            get => _CloseCommand;
            set
            {
                if (Equals(_CloseCommand, value)) return;
                _CloseCommand = value;
                OnPropertyChanged(nameof(CloseCommand));
            }
        }
        public ICommand SelectZoneCommand
        {
            get => _SelectZoneCommand;
            set
            {
                if (Equals(_SelectZoneCommand, value)) return;
                _SelectZoneCommand = value;
                OnPropertyChanged(nameof(SelectZoneCommand));
            }
        }
        public ICommand SelectApplianceCommand
        {
            get => _SelectApplianceCommand;
            set
            {
                if (Equals(_SelectApplianceCommand, value)) return;
                _SelectApplianceCommand = value;
                OnPropertyChanged(nameof(SelectApplianceCommand));
            }
        }

        /// <summary>
        /// Private, but its setter still raises PropertyChanged. Within this class it only feeds
        /// log messages and the navigation parameters.
        /// </summary>
        private string HubId
        {
            get => _HubId;
            set
            {
                // Ordinal comparison, so values differing only in case count as different ids.
                if (string.Equals(_HubId, value, StringComparison.Ordinal)) return;
                _HubId = value;
                OnPropertyChanged(nameof(HubId));
            }
        }

        public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);
            try
            {
                // HubId is only assigned when the key is present. Returning with parameters that
                // lack "hubId" keeps the earlier value.
                if (parameters.ContainsKey("hubId"))
                {
                    HubId = parameters.GetValue<string>("hubId");
                }

            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                //If we don't clear the parameters after applying, every time we navigate back to this page
                //It will continue to subscribe to anything we've put into the parameters which can reload
                //The data after it's been changed elsewhere.
                parameters.Clear();
            }
        }

        /// <summary>
        /// Browser.OpenAsync is not awaited, so the finally block releases CanNavigate as soon as
        /// the launch has started.
        /// </summary>
        private void ExecuteNeedHelpCommand(object obj)
        {
            Logger.LogEvent("User has pressed the need help link. Hub Id: " + HubId);
            // The tap is logged before the guard, so ignored taps are still recorded.
            if (!CanNavigate) return;
            CanNavigate = false;
            try
            {
                Logger.LogEvent("Launching AddZoneApplianceURL in browser. Hub Id: " + HubId);
                Browser.OpenAsync(new Uri("https://www.heater-maker.example/iot/AddZoneAppliance"));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Confirmation and any navigation are left to the base helper
        /// ShowSimpleCancelConfirmationDialogMessage. The two log lines are handed to it, and this
        /// method writes neither of them itself.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent("User has pressed the close button. Hub Id: " + HubId);

            if (!CanNavigate) return;
            CanNavigate = false;
            try
            {
                //Navigate back to ProductsAndServices view
                var logging = new List<string>();
                logging.Add($"User has canceled adding zone appliance. Hub Id: {HubId}");
                logging.Add($"Navigating back from {nameof(AddZoneApplianceViewModel)}. Hub Id: {HubId}");
                await ShowSimpleCancelConfirmationDialogMessage(logging);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Builds a fresh "hubId" parameter for the "../AddZone" route. The guard stays held until
        /// NavigateAsync completes or throws.
        /// </summary>
        private async void ExecuteSelectZoneCommand(object obj)
        {
            Logger.LogEvent("User has selected to add a zone. Hub Id: " + HubId);
            if (!CanNavigate) return;
            CanNavigate = false;
            try
            {
                //Navigate to AddZone View
                Dictionary<string, object> param = new Dictionary<string, object> { { "hubId", HubId } };
                await NavigationService.NavigateAsync("../AddZone", param, true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Same pattern as ExecuteSelectZoneCommand, but targets "../AddApplianceVerifyPage".
        /// </summary>
        private async void ExecuteSelectApplianceCommand(object obj)
        {
            Logger.LogEvent("User has selected to add an appliance. Hub Id: " + HubId);
            if (!CanNavigate) return;
            CanNavigate = false;
            try
            {
                //Navigate to AddAppliance View
                Dictionary<string, object> param = new Dictionary<string, object> { { "hubId", HubId } };
                await NavigationService.NavigateAsync("../AddApplianceVerifyPage", param, true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                // Releases the guard whether navigation succeeded or the exception was logged.
                CanNavigate = true;
            }
        }
    }
}
