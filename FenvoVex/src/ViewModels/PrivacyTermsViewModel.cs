/*
 * View model for a privacy settings page. On arrival it loads the cached user and keeps a second
 * copy as a baseline. The back command compares the three consent flags against that baseline.
 * When any flag differs, it saves the flags to the server, switches analytics and crash reporting
 * to match, updates the cache and then navigates back; otherwise it only navigates back. Three
 * more commands open fixed policy addresses in the browser, and every command passes through the
 * base class's CanNavigate guard.
 */
using System.Windows.Input;
using Acr.UserDialogs;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.Networking;

namespace FenvoVex.ViewModels
{
	public class PrivacyTermsViewModel : BaseViewModel
	{
		private readonly IAPIService _apiService;
		private readonly DialogMessages _dialogMessages;
		/// <summary>
		/// Baseline user taken when the page is entered; BackToSettingsPage compares its consent
		/// flags with UserDetails to decide whether a save is needed.
		/// </summary>
		private User _origionalUserDetails;
		private ICommand navigateBackToSettingsCommand;
		private ICommand privacyPolicyCommand;
		private ICommand termsAndConditionsCommand;
		private ICommand cookiePolicyCommand;
		private User userDetails;

		public PrivacyTermsViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService, popupService)
		{
			_dialogMessages = dialogMessages;
			_apiService = apiService;

			NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
			PrivacyPolicyCommand = new Command(ExecutePrivacyPolicyCommand);
			TermsAndConditionsCommand = new Command(ExecuteTermsAndConditionsCommand);
			CookiePolicyCommand = new Command(ExecuteCookiePolicyCommand);
		}

		public ICommand NavigateBackToSettingsCommand
		{
			get => navigateBackToSettingsCommand;
			set
			{
				if (Equals(navigateBackToSettingsCommand, value))
					return;

				navigateBackToSettingsCommand = value;
				OnPropertyChanged(nameof(NavigateBackToSettingsCommand));
			}
		}

		public ICommand PrivacyPolicyCommand
		{
			get => privacyPolicyCommand;
			set
			{
				if (Equals(privacyPolicyCommand, value))
					return;

				privacyPolicyCommand = value;
				OnPropertyChanged(nameof(PrivacyPolicyCommand));
			}
		}

		public ICommand TermsAndConditionsCommand
		{
			get => termsAndConditionsCommand;
			set
			{
				if (Equals(termsAndConditionsCommand, value))
					return;

				termsAndConditionsCommand = value;
				OnPropertyChanged(nameof(TermsAndConditionsCommand));
			}
		}

		public ICommand CookiePolicyCommand
		{
			get => cookiePolicyCommand;
			set
			{
				if (Equals(cookiePolicyCommand, value))
					return;

				cookiePolicyCommand = value;
				OnPropertyChanged(nameof(CookiePolicyCommand));
			}
		}

		public User UserDetails
		{
			get => userDetails;
			set
			{
				if (Equals(userDetails, value))
					return;

				userDetails = value;
				OnPropertyChanged(nameof(UserDetails));
			}
		}

		public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
		{
			base.ApplyQueryAttributes(parameters);

			try
			{
				UserDetails = await Authentication.GetUserFromCache();
				// The baseline comes from Clone() rather than the same reference, so the later
				// comparison can report a difference when flags are changed through UserDetails.
				_origionalUserDetails = UserDetails.Clone();
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, true);
			}
			finally
			{
				// Runs whether or not loading the user failed, so the dictionary is emptied in
				// both cases.
				parameters.Clear();
			}
		}

		private async void BackToSettingsPage(object obj)
		{
			Logger.LogEvent("User has pressed the back to settings button.");
			//Navigate back to the settings page - guard block
			if (CanNavigate)
			{
				// The guard stays false across every await below and is restored in finally even
				// when saving or navigating throws, so a second tap during that time does nothing.
				CanNavigate = false;
				try
				{
					// User details has changed, update on server and locally, then navigate
					if (!(_origionalUserDetails.AgreedToMarketing == UserDetails.AgreedToMarketing &&
						_origionalUserDetails.AgreedToThirdPartyMarketing == UserDetails.AgreedToThirdPartyMarketing &&
						_origionalUserDetails.AgreedToLogging == UserDetails.AgreedToLogging))
					{
						// Example: baseline AgreedToLogging false, now true, so the AND is false,
						// its negation true, and the save runs. SaveUserPreferences navigates back
						// itself, both after a successful save and from the OK button of its
						// failure dialog.
						await SaveUserPreferences();
					}
					else
					{
						Logger.LogEvent("Navigating back from PrivacyTermsViewModel");
						await NavigationService.GoBackAsync();
					}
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
		}

		private void ExecutePrivacyPolicyCommand(object obj)
		{
			Logger.LogEvent("User has pressed the privacy policy button.");
			//Open the privacy policy in the browser - guard block
			if (CanNavigate)
			{
				CanNavigate = false;
				try
				{
					Logger.LogEvent($"Launching PrivacyUrl in browser.");
					// The returned task is not awaited, so the finally block restores CanNavigate
					// as soon as the launch has been started.
					Microsoft.Maui.ApplicationModel.Browser.OpenAsync(new Uri("https://www.vendor.example/iot/privacy-policy"));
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
		}

		private void ExecuteTermsAndConditionsCommand(object obj)
		{
			Logger.LogEvent("User has pressed the terms and conditions button.");
			//Open the terms and conditions in the browser - guard block
			if (CanNavigate)
			{
				CanNavigate = false;
				try
				{
					Logger.LogEvent($"Launching TermsAndConditionsLink in browser.");
					Microsoft.Maui.ApplicationModel.Browser.OpenAsync(new Uri("https://www.vendor.example/iot/controls-tsandcs"));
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
		}

		private void ExecuteCookiePolicyCommand(object obj)
		{
			Logger.LogEvent("User has pressed the cookie policy button.");
			//Open the cookie policy in the browser - guard block
			if (CanNavigate)
			{
				CanNavigate = false;
				try
				{
					Logger.LogEvent($"Launching CookieUrl in browser.");
					Microsoft.Maui.ApplicationModel.Browser.OpenAsync(new Uri("https://www.vendor.example/iot/cookie-policy"));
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
		}

		private async Task SaveUserPreferences()
		{
			Logger.LogEvent("Executing SaveUserPreferences.");

			try
			{
				//Check we have internet
				if (Connectivity.NetworkAccess != NetworkAccess.Internet)
				{
					// Throwing here sends the offline case to the catch below, so the user sees
					// the same failure dialog as for an API error, and nothing is sent or cached.
					throw new Exception("No internet to save user preferences");
				}

				// The loading indicator is disposed when this block ends, whether normally or by
				// an exception, so it is gone before the failure dialog is shown.
				using (_dialogs.Loading(LanguageResources.Saving))
				{
					//Build the user preferences request for the server
					var requestUserPreferences = new UpdateUserPreferencesRequest
					{
						AgreedToMarketing = UserDetails.AgreedToMarketing,
						AgreedToThirdPartyMarketing = UserDetails.AgreedToThirdPartyMarketing,
						AgreedToLogging = UserDetails.AgreedToLogging
					};

					// Set analytics and crashes to enabled or disabled based on user preferences
					await Analytics.SetEnabledAsync(UserDetails.AgreedToLogging);
					// Both switches follow AgreedToLogging before the server call, so they take
					// effect even if the API call below then fails.
					await Crashes.SetEnabledAsync(UserDetails.AgreedToLogging);

					Logger.LogEvent($"Calling Api to update user preferences. Agreed to Marketing: {UserDetails?.AgreedToMarketing} Agreed to Third Party Marketing: {UserDetails?.AgreedToThirdPartyMarketing} Agreed to Logging: {UserDetails?.AgreedToLogging}");
					//Call api and save the user preferences
					await _apiService.UpdateUserPreferences(requestUserPreferences);
					Logger.LogEvent("User preferences updated from API OK");

					Logger.LogEvent("Storing user changed to local storage");
					// The cache is written only after the API call returns without throwing, so a
					// failed call leaves the cached user at its previous values.
					await Authentication.UpdateUserInCache(UserDetails);
					Logger.LogEvent("Local storage updated successfully");

					//Navigate back to the previous page
					Logger.LogEvent($"Navigating back from PrivacyTermsViewModel");
					await NavigationService.GoBackAsync();
				}

			}
			catch (Exception ex)
			{
				Logger.LogException(ex);

				// Any failure ends in a dialog with a single OK button that navigates back, so the
				// page is left without the preferences having been saved to the server.
				var DialogConfig = new DialogConfig(LanguageResources.CouldNotUpdateUserPreferences, LanguageResources.CouldNotUpdateUserPreferencesDetail)
				{
					Buttons = new List<ButtonConfig>()
				};

				DialogConfig.Buttons.Add(new ButtonConfig()
				{
					Text = LanguageResources.OKUppercase,
					ButtonStyle = EButtonStyleType.Primary,
					ButtonAction = async () =>
					{
						Logger.LogEvent("Navigating back from ");
						await NavigationService.GoBackAsync();
					}
				});

				await _popupService.ShowPopupAsync(new MessageDialog(DialogConfig));
			}
		}
	}
}
