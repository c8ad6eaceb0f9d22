/*
 * View model for a screen that offers to replace a paired hub. Navigation delivers the hub through
 * ApplyQueryAttributes, which stores it and builds the detail text that both commands later rely
 * on. The close and replace commands share the inherited CanNavigate flag: each clears it before
 * awaiting navigation and restores it in finally, so a second tap during a pending navigation is
 * ignored. Replace passes the stored hub on to "AddHubVerifyPage".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Input;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using Microsoft.Maui.Controls;

namespace FenvoVex.ViewModels
{
    public class ReplaceHubPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Set only in ApplyQueryAttributes and null until a "hub" parameter arrives, which is why
        /// the log lines use the null-conditional operator.
        /// </summary>
        private Hub _hubToReplace;
        
        /// <inheritdoc />
        public ReplaceHubPageViewModel(INavigationService navigationService, IPopupService popupService) : base(
            navigationService, popupService)
        {
            // Both commands are built once here, so the property setters below normally run only
            // during construction.
            CloseCommand = new Command(ExecuteCloseCommand);   
            ReplaceHubCommand = new Command(ExecuteReplaceHubCommand);
        }

        /// <summary>
        /// Command to close the screen
        /// </summary>
        public ICommand CloseCommand
        {
            get => closeCommand;
            set
            {
                // Raises the change notification only when a different command is assigned.
                if (Equals(closeCommand,value)) return;
                closeCommand = value;
                OnPropertyChanged(nameof(CloseCommand));
            }
        }
        
        /// <summary>
        /// Command to replace the paired hub
        /// </summary>
        public ICommand ReplaceHubCommand
        {
            get => replaceHubCommand;
            set
            {
                if (Equals(replaceHubCommand,value)) return;
                replaceHubCommand = value;
                OnPropertyChanged(nameof(ReplaceHubCommand));
            }
        }
        
        /// <summary>
        /// Replace hub detail
        /// </summary>
        public string ReplaceHubDetail
        {
            get => replaceHubDetail;
            set
            {
                // Ordinal comparison, so only a real text change notifies the bound view.
                if (String.Equals(replaceHubDetail,value, StringComparison.Ordinal)) return;
                replaceHubDetail = value;
                OnPropertyChanged(nameof(ReplaceHubDetail));
            }
        }
        
        /// <inheritdoc />
        public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);
            try
            {
                // When the key is absent, the previous hub and detail text stay as they were.
                if (parameters.ContainsKey("hub"))
                {
                    _hubToReplace = parameters.GetValue<Hub>("hub");
                    // The resource string receives HubId as its first format argument; a null hub
                    // throws here, and the catch below logs it instead of letting it escape.
                    ReplaceHubDetail = String.Format(LanguageResources.ReplaceHubDetail, _hubToReplace.HubId);
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, this);
            }
            finally
            {
                // Runs even after a failure, so the same dictionary applied again yields no hub
                // and is not processed twice.
                parameters.Clear();
            }
        }
        
        /// <summary>
        /// Method for close command
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent("User has pressed the close button. Hub Id: " + _hubToReplace?.HubId, this);
            // When false, another navigation is pending and this tap is dropped after logging.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("Navigating back from ReplaceHubPageViewModel", this);
                    await NavigationService.GoBackAsync(null);
                }
                finally
                {
                    // Restores the flag even if GoBackAsync throws.
                    CanNavigate = true;
                }
            }
        }
        
        /// <summary>
        /// Method for replace hub command
        /// </summary>
        private async void ExecuteReplaceHubCommand(object obj)
        {
            Logger.LogEvent("User has pressed the replace hub button. Hub Id: " + _hubToReplace?.HubId, this);
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The hub is forwarded as is and is null if no "hub" parameter was received.
                    Dictionary<string,object> param = new()
                    {
                        { "displayInfo", false },
                        { "hubToReplace", _hubToReplace },
                    };
                    await NavigationService.NavigateAsync("AddHubVerifyPage", param, true);
                }
                catch (Exception ex)
                {
                    // The exception is logged here because the caller of an async void method
                    // cannot await it or catch it.
                    Logger.LogException(ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        
        /// <summary>
        /// Close command.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand closeCommand;
        
        /// <summary>
        /// Replace hub command.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICommand replaceHubCommand;
        
        /// <summary>
        /// Replace hub detail
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string replaceHubDetail;
        
    }
}
