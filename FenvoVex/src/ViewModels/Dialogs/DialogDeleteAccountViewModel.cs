/*
 * Backs a popup that asks the user to confirm account deletion, and also links to the policy
 * pages. The constructor resolves an API service from the app's service provider and creates four
 * commands, which the view binds to along with CanNavigate. When a dialog button is tapped, the
 * user's choice goes to whoever set ClosePopupAction: true for the confirm button, false
 * otherwise. Each of the three link commands opens a fixed web page in the system browser. All
 * four commands share the CanNavigate flag. Each clears it while working and restores it in a
 * finally block, so a tap that comes while it is false does nothing.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common.Util;
using FenvoVex.Services.Interfaces;
using FenvoVex.Resx;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;

namespace FenvoVex.ViewModels.Dialogs
{
    public class DialogDeleteAccountViewModel : ObservableObject
    {
        /// <summary>
        /// GetRequiredService throws if IAPIService is not registered, so this view model can only
        /// be built after the app's service provider is set up. Each command is assigned through
        /// its property setter, which raises PropertyChanged once.
        /// </summary>
        public DialogDeleteAccountViewModel()
        {
            _apiService = App.ServiceProvider.GetRequiredService<IAPIService>();
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
            PrivacyPolicyCommand = new Command(ExecutePrivacyPolicyCommand);
            CookiePolicyCommand = new Command(ExecuteCookiePolicyCommand);
            TermsAndConditionsCommand = new Command(ExecuteTermsAndConditionsCommand);
        }

        private readonly IAPIService _apiService;

        private ICommand buttonTappedCommand;
        private ICommand privacyPolicyCommand;
        private ICommand cookiePolicyCommand;
        private ICommand termsAndConditionsCommand;
        /// <summary>
        /// Starts true so the first tap on any control is accepted.
        /// </summary>
        private bool canNavigate = true;

        /// <summary>
        /// The method to run when the popup has completed.
        /// </summary>
        public Func<bool?, Task> ClosePopupAction;

        /// <summary>
        /// The command to run when a dialog button is tapped
        /// </summary>
        public ICommand ButtonTappedCommand {
            get => buttonTappedCommand;
            set {
                if(Equals(buttonTappedCommand, value))
                    return;
                buttonTappedCommand = value;
                OnPropertyChanged(nameof(ButtonTappedCommand));
            }
        }

        /// <summary>
        /// The command to run to open the Privacy policy weblink
        /// </summary>
        public ICommand PrivacyPolicyCommand {
            get => privacyPolicyCommand;
            set {
                if(Equals(privacyPolicyCommand, value))
                    return;
                privacyPolicyCommand = value;
                OnPropertyChanged(nameof(PrivacyPolicyCommand));
            }
        }

        /// <summary>
        /// The command to run to open the Cookie policy weblink
        /// </summary>
        public ICommand CookiePolicyCommand {
            get => cookiePolicyCommand;
            set {
                if(Equals(cookiePolicyCommand, value))
                    return;
                cookiePolicyCommand = value;
                OnPropertyChanged(nameof(CookiePolicyCommand));
            }
        }

        /// <summary>
        /// The command to run to open the Terms and Conditions weblink
        /// </summary>
        public ICommand TermsAndConditionsCommand {
            get => termsAndConditionsCommand;
            set {
                if(Equals(termsAndConditionsCommand, value))
                    return;
                
                termsAndConditionsCommand = value;
                OnPropertyChanged(nameof(TermsAndConditionsCommand));
            }
        }

        /// <summary>
        /// Should the items on the page allow to be touched/clicked.
        /// </summary>
        public bool CanNavigate 
        {
            get => canNavigate;
            set
            {
                if (canNavigate == value)
                    return;
                canNavigate = value;
                OnPropertyChanged(nameof(CanNavigate));
            }
        }

        /// <summary>
        /// Maps the command parameter to the popup result. "Button2" gives true, and any other
        /// value, "Button1" included, gives false. Only those two values get a localized label in
        /// the log; any other parameter logs an empty label. For example, "Button1" logs the Cancel
        /// text and closes with false.
        /// </summary>
        async void ExecuteButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                // Cleared before awaiting the close callback, so taps during the await fail the
                // CanNavigate check. The finally block restores it even if the callback throws.
                CanNavigate = false;
                try {
                    var result = obj.ToString();
                    var buttonTextForLogging = string.Empty;
                    if (result == "Button1")
                    {
                        buttonTextForLogging = LanguageResources.Cancel;
                    }
                    if (result == "Button2")
                    {
                        buttonTextForLogging = LanguageResources.YesDelete;
                    }
                    Logger.LogEvent($"User has pressed {buttonTextForLogging}.");
                    // The owner's callback takes a bool?, but this method only ever passes true or
                    // false, never null.
                    await ClosePopupAction?.Invoke(result == "Button2");
                }
                finally {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The tap is logged before the CanNavigate check, so it is recorded even when the launch
        /// is skipped.
        /// </summary>
        void ExecutePrivacyPolicyCommand(object obj) {
            
            Logger.LogEvent("User has pressed the privacy policy button.");

            if(CanNavigate) {
                CanNavigate = false;
                try {
                    // The inner catch logs an exception thrown while building the Uri or starting
                    // the launch, so it does not leave this async-free command handler. The outer
                    // finally then puts the flag back.
                    try {
                        Logger.LogEvent("Launching PrivacyUrl in browser.");
                        Browser.OpenAsync(new Uri("https://www.vendor.example/iot/privacy-policy"));
                    }
                    catch (Exception e) {
                        Logger.LogException(e);
                    }
                }
                finally {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Same flow as ExecutePrivacyPolicyCommand, opening the cookie policy page instead.
        /// </summary>
        void ExecuteCookiePolicyCommand(object obj) {
            
            Logger.LogEvent("User has pressed the cookie policy button.");

            if(CanNavigate) {
                CanNavigate = false;
                try {
                    try {
                        Logger.LogEvent("Launching CookieUrl in browser.");
                        Browser.OpenAsync(new Uri("https://www.vendor.example/iot/cookie-policy"));
                    }
                    catch (Exception e) {
                        Logger.LogException(e);
                    }
                }
                finally {
                    CanNavigate = true;
                }
            }
        }
        
        /// <summary>
        /// Same flow as ExecutePrivacyPolicyCommand, opening the terms and conditions page instead.
        /// </summary>
        void ExecuteTermsAndConditionsCommand(object obj) {
            
            Logger.LogEvent("User has pressed the terms and conditions button.");

            if(CanNavigate) {
                CanNavigate = false;
                try {
                    try {
                        Logger.LogEvent("Launching TermsAndConditionsLink in browser.");
                        Browser.OpenAsync(new Uri("https://www.vendor.example/iot/controls-tsandcs"));
                    }
                    catch (Exception e) {
                        Logger.LogException(e);
                    }
                }
                finally {
                    CanNavigate = true;
                }
            }
        }
    }
}
