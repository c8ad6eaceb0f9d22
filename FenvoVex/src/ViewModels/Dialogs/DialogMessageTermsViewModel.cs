/*
 * Backs a terms-acceptance popup with five bound commands. Accept and cancel close the popup
 * through ClosePopupAction with true or false. The other three open fixed policy pages in the
 * system browser through Browser.OpenAsync. Accepting also starts a background call to
 * IAPIService.AcceptTermsAndConditions and closes the popup without waiting for it, so the popup's
 * result does not show whether the server call succeeded. All five commands share CanNavigate to
 * drop taps that arrive while one of them is running.
 */
using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common.Util;
using FenvoVex.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace FenvoVex.ViewModels.Dialogs
{
    public class DialogMessageTermsViewModel : ObservableObject
    {
        /// <summary>
        /// Receives true after accept and false after cancel. The handlers await the returned task
        /// before clearing the guard.
        /// </summary>
        public Func<bool, System.Threading.Tasks.Task> ClosePopupAction;

        /// <summary>
        /// Resolved once in the constructor. GetRequiredService throws InvalidOperationException
        /// when no IAPIService is registered, so that failure happens while this view model is
        /// being built, not when the user taps accept.
        /// </summary>
        private readonly IAPIService _apiService;
        
        private ICommand _acceptButtonCommand;

        public ICommand AcceptButtonCommand
        {
            get { return _acceptButtonCommand; }
            set
            {
                if (Equals(_acceptButtonCommand, value)) return;
                _acceptButtonCommand = value;
                OnPropertyChanged(nameof(AcceptButtonCommand));
            }
        }

        private ICommand _cancelButtonCommand;

        public ICommand CancelButtonCommand
        {
            get { return _cancelButtonCommand; }
            set
            {
                if (Equals(_cancelButtonCommand, value)) return;
                _cancelButtonCommand = value;
                OnPropertyChanged(nameof(CancelButtonCommand));
            }
        }

        private ICommand _privatePolicyCommand;

        public ICommand PrivacyPolicyCommand
        {
            get { return _privatePolicyCommand; }
            set
            {
                if (Equals(_privatePolicyCommand, value)) return;
                _privatePolicyCommand = value;
                OnPropertyChanged(nameof(PrivacyPolicyCommand));
            }
        }

        private ICommand _cookiePolicyCommand;

        public ICommand CookiePolicyCommand
        {
            get { return _cookiePolicyCommand; }
            set
            {
                if (Equals(_cookiePolicyCommand, value)) return;
                _cookiePolicyCommand = value;
                OnPropertyChanged(nameof(CookiePolicyCommand));
            }
        }

        private ICommand _termsAndConditionsCommand;

        public ICommand TermsAndConditionsCommand
        {
            get { return _termsAndConditionsCommand; }
            set
            {
                if (Equals(_termsAndConditionsCommand, value)) return;
                _termsAndConditionsCommand = value;
                OnPropertyChanged(nameof(TermsAndConditionsCommand));
            }
        }

        /// <summary>
        /// Shared by all five commands, so a tap on a link and a tap on accept cannot both proceed
        /// together.
        /// </summary>
        private bool canNavigate = true;

        public bool CanNavigate
        {
            get => canNavigate;
            set
            {
                if (canNavigate == value)
                    return;

                canNavigate = value;
                OnPropertyChanged();
            }
        }
        
        public DialogMessageTermsViewModel()
        {
            // App.ServiceProvider has to be built before this view model is constructed.
            _apiService = App.ServiceProvider.GetRequiredService<IAPIService>();
            
            AcceptButtonCommand = new Command(ExecuteAcceptButtonCommand);
            CancelButtonCommand = new Command(ExecuteCancelButtonCommand);
            PrivacyPolicyCommand = new Command(ExecutePrivacyPolicyCommand);
            CookiePolicyCommand = new Command(ExecuteCookiePolicyCommand);
            TermsAndConditionsCommand = new Command(ExecuteTermsAndConditionsCommand);
        }

        private async void ExecuteAcceptButtonCommand(object obj)
        {
            Logger.LogEvent("User has pressed the accept button.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // StartNew with an async lambda returns a Task<Task> that counts as finished
                    // at the lambda's first await. The result is discarded, so nothing outside
                    // observes the API call. The lambda's own try/catch is the only place API
                    // errors are handled, and they are only logged.
                    _ = System.Threading.Tasks.Task.Factory.StartNew(
                        async () =>
                        {
                            try
                            {
                                Logger.LogEvent("Calling API to accept terms.");
                                await _apiService.AcceptTermsAndConditions();
                                Logger.LogEvent("API has returned successfully.");
                            }
                            catch (Exception ex)
                            {
                                Logger.LogException(ex);
                            }
                        });
                    // Runs right after the call is scheduled. The popup can therefore close
                    // before, during or after the API request, and the opener gets true whatever
                    // the server returns.
                    await ClosePopupAction?.Invoke(true);
                }
                finally
                {
                    // Restored once the close task completes.
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteCancelButtonCommand(object obj)
        {
            Logger.LogEvent("User has pressed the cancel button.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Declining makes no API call. It only reports false to the opener.
                    await ClosePopupAction?.Invoke(false);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// This handler is synchronous. The task from Browser.OpenAsync is not awaited, so
        /// CanNavigate is restored as soon as the launch has been requested. The inner catch
        /// handles only exceptions raised while starting it, such as from the Uri constructor.
        /// </summary>
        private void ExecutePrivacyPolicyCommand(object obj)
        {
            Logger.LogEvent("User has pressed the privacy policy button.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The inner try logs launch errors. The outer try/finally makes sure the guard
                    // is reset even if logging throws.
                    try
                    {
                        Logger.LogEvent("Launching PrivacyUrl in browser.");
                        Browser.OpenAsync(new Uri("https://www.heatvendor.example/iot/privacy-policy"));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Same pattern as the privacy policy handler, but it opens the cookie policy page.
        /// </summary>
        private void ExecuteCookiePolicyCommand(object obj)
        {
            Logger.LogEvent("User has pressed the cookie policy button.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    try
                    {
                        Logger.LogEvent("Launching CookieUrl in browser.");
                        Browser.OpenAsync(new Uri("https://www.heatvendor.example/iot/cookie-policy"));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Same pattern again, for the terms and conditions page.
        /// </summary>
        private void ExecuteTermsAndConditionsCommand(object obj)
        {
            Logger.LogEvent("User has pressed the terms and conditions button.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    try
                    {
                        Logger.LogEvent("Launching TermsAndConditionsLink in browser.");
                        Browser.OpenAsync(new Uri("https://www.heatvendor.example/iot/controls-tsandcs"));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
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
