/*
 * Backs the help page with four bindable commands: one returns to the previous page through the
 * navigation service, and three open fixed web pages in the system browser. Each handler logs the
 * button press, then uses the CanNavigate flag inherited from BaseViewModel as a guard. It clears
 * the flag before acting and restores it in a finally block, so a failure cannot leave the flag
 * cleared. Errors are logged rather than rethrown. The command properties raise change
 * notifications only when a different instance is assigned.
 */
using System;
using System.Windows.Input;
using FenvoVex.Common.Util;
using FenvoVex.Services.Interfaces;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace FenvoVex.ViewModels;

/// <summary>
/// Inherits from <see cref="BaseViewModel"/>.
/// </summary>
/// <remarks>
/// Provides the following commands:
///
///   <list type="bullet">
///     <item>
///       <term>NavigateBackToSettingsCommand</term>
///       <description>Returns to the settings page.</description>
///     </item>
///     <item>
///       <term>FAQCommand</term>
///       <description>Open our FAQs in a browser.</description>
///     </item>
///     <item>
///       <term>TutorialsCommand</term>
///       <description>Open our tutorials in a browser.</description>
///     </item>
///     <item>
///       <term>ContactCommand</term>
///       <description>Open our contact web page in a browser.</description>
///     </item>
///   </list>
/// </remarks>
public class HelpPageViewModel : BaseViewModel {
    #region Private Fields
    /// <summary>
    /// Backing fields for the four command properties; the constructor fills them through the
    /// property setters, so each assignment also raises PropertyChanged.
    /// </summary>
    private ICommand _NavigateBackToSettingsCommand;
    private ICommand _FAQCommand;
    private ICommand _TutorialsCommand;
    private ICommand _ContactCommand;
    #endregion
    #region Constructors
    /// <summary>
    /// Both services are handed straight to BaseViewModel. The commands get no CanExecute delegate,
    /// so bound buttons stay enabled and the handlers check CanNavigate themselves.
    /// </summary>
    public HelpPageViewModel (INavigationService navigationService, IPopupService popupService) : base (navigationService, popupService) {
        NavigateBackToSettingsCommand = new Command (BackToSettingsPage);
        FAQCommand = new Command (LaunchFAQ);
        TutorialsCommand = new Command (LaunchTutorials);
        ContactCommand = new Command (LaunchContact);
    }
    #endregion
    #region Public Properties
    public ICommand NavigateBackToSettingsCommand {
        get => _NavigateBackToSettingsCommand;
        set {
            // object.Equals skips both the store and the notification when the same instance is
            // assigned again, or when null replaces null.
            if (Equals (_NavigateBackToSettingsCommand, value))
                return;
            _NavigateBackToSettingsCommand = value;
            OnPropertyChanged (nameof (NavigateBackToSettingsCommand));
        }
    }
    public ICommand FAQCommand {
        get => _FAQCommand;
        set {
            if (Equals (_FAQCommand, value))
                return;
            _FAQCommand = value;
            OnPropertyChanged (nameof (FAQCommand));
        }
    }
    public ICommand TutorialsCommand {
        get => _TutorialsCommand;
        set {
            if (Equals (_TutorialsCommand, value))
                return;
            _TutorialsCommand = value;
            OnPropertyChanged (nameof (TutorialsCommand));
        }
    }
    public ICommand ContactCommand {
        get => _ContactCommand;
        set {
            if (Equals (_ContactCommand, value))
                return;
            _ContactCommand = value;
            OnPropertyChanged (nameof (ContactCommand));
        }
    }
    #endregion
    #region Private Methods
    /// <summary>
    /// This handler is async void so it fits the Command constructor, and the catch below keeps any
    /// exception from GoBackAsync inside the handler, where it is logged.
    /// </summary>
    private async void BackToSettingsPage (object obj) {
        Logger.LogEvent ("User has pressed the back button", this);

        // Clearing CanNavigate before the await means a second tap during navigation falls through
        // without starting another GoBackAsync call.
        if (CanNavigate) {
            CanNavigate = false;

            try {
                Logger.LogEvent ("Navigating back from HelpPageViewModel", this);

                await NavigationService.GoBackAsync (null);
            }
            catch (Exception ex) {
                Logger.LogException (ex, this);
            }
            finally {
                CanNavigate = true;
            }
        }
    }
    private void LaunchFAQ (object obj) {
        Logger.LogEvent ("User has pressed the FAQ button", this);

        if (CanNavigate) {
            CanNavigate = false;

            try {
                try {
                    Logger.LogEvent ("Launching FAQUrl in browser.", this);

                    // The task from OpenAsync is discarded rather than awaited, so the finally
                    // block restores CanNavigate as soon as the launch has been started, not when
                    // the browser appears.
                    _ = Browser.OpenAsync (new Uri ("https://www.heating-vendor.example/iot/FAQ"));
                }
                catch (Exception ex) {
                    Logger.LogException (ex, this);
                }
            }
            finally {
                CanNavigate = true;
            }
        }
    }
    /// <summary>
    /// Same guard-and-log pattern as LaunchFAQ, differing only in the log text and the page opened.
    /// </summary>
    private void LaunchTutorials (object obj) {
        Logger.LogEvent ("User has pressed the tutorials button", this);

        if (CanNavigate) {
            CanNavigate = false;

            try {
                try {
                    Logger.LogEvent ("Launching TutorialsUrl in browser.", this);

                    _ = Browser.OpenAsync (new Uri ("https://www.heating-vendor.example/iot/Tutorials"));
                }
                catch (Exception ex) {
                    Logger.LogException (ex, this);
                }
            }
            finally {
                CanNavigate = true;
            }
        }
    }
    /// <summary>
    /// Same pattern again, for the contact page.
    /// </summary>
    private void LaunchContact (object obj) {
        Logger.LogEvent ("User has pressed the contact button", this);

        if (CanNavigate) {
            CanNavigate = false;

            try {
                try {
                    Logger.LogEvent ("Launching ContactUrl in browser.", this);

                    _ = Browser.OpenAsync (new Uri ("https://www.heating-vendor.example/iot/Contact"));
                }
                catch (Exception ex) {
                    Logger.LogException (ex, this);
                }
            }
            finally {
                CanNavigate = true;
            }
        }
    }
    #endregion
}
