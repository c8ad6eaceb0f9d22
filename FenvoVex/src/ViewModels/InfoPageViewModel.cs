using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using static FenvoVex.Common.Constants.MessengerTypes;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.MsalClient;
using FenvoVex.Resx;
using FenvoVex.Services;
using FenvoVex.Services.Interfaces;
using Microsoft.Maui.Storage;

namespace FenvoVex.ViewModels;

public class InfoPageViewModel : BaseViewModel
{
    /// <summary>
    /// Together these mean five taps, each less than 1000 ms after the one before.
    /// </summary>
    private const int NumberOfTapsRequired = 5;
    private const int ToleranceInMs = 1000;
    private readonly IFeatureTogglesService _featureTogglesService;
    private ICommand _navigateBackToSettingsCommand;
    private ICommand _featureTogglesCommand;
    private ICommand _hideShowEnvironmentOverlayCommand;
    private ObservableCollection<FeatureToggleGroup> _featureToggles;
    private string _versionNumber;
    private bool _showHiddenFeatures;
    /// <summary>
    /// Both tap gestures share this counter and timestamp, so taps on either control count toward
    /// the same sequence.
    /// </summary>
    private DateTime? lastTap = null;
    private byte numberOfTaps = 0;
   
    public InfoPageViewModel(INavigationService navigationService, IPopupService popupService, IFeatureTogglesService featureTogglesService) : base(navigationService, popupService)
    {
        _featureTogglesService = featureTogglesService;
        NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
        HideShowEnvironmentOverlayCommand = new Command(ExecuteHideShowEnvironmentOverlayCommand);
        FeatureTogglesCommand = new Command(ExecuteFeatureTogglesCommand);
        FeatureToggles = new ObservableCollection<FeatureToggleGroup>();
    }

    #region Commands

    // This Command executes when the user presses the close button
    public ICommand NavigateBackToSettingsCommand
    {
        get => _navigateBackToSettingsCommand;
        set
        {
            if (Equals(_navigateBackToSettingsCommand, value))
                return;
            _navigateBackToSettingsCommand = value;
            OnPropertyChanged(nameof(NavigateBackToSettingsCommand));
        }
    }
    
    public ICommand FeatureTogglesCommand
    {
        get => _featureTogglesCommand;
        set
        {
            if (Equals(_featureTogglesCommand, value))
                return;
            _featureTogglesCommand = value;
            OnPropertyChanged(nameof(FeatureTogglesCommand));
        }
    }

    #endregion Commands

    #region Properties

    // The current localized copyright text
    public string CopyrightInfo
    {
        get
        {
            // The year is read from the clock on each get, and no change notification is raised
            // for it.
            return $"©{DateTime.Now.ToString("yyyy")} {LanguageResources.CopyrightInfo}";
        }
    }
	
	public ICommand HideShowEnvironmentOverlayCommand
    {
        get => _hideShowEnvironmentOverlayCommand;
        set
        {
            if (Equals(_hideShowEnvironmentOverlayCommand, value))
                return;
            _hideShowEnvironmentOverlayCommand = value;
            OnPropertyChanged(nameof(HideShowEnvironmentOverlayCommand));
        }
    }
	
	public ObservableCollection<FeatureToggleGroup> FeatureToggles
	{
		get => _featureToggles;
		set
		{
			if (Equals(_featureToggles, value))
				return;
			_featureToggles = value;
			OnPropertyChanged(nameof(FeatureToggles));
		}
	}
	
	// The version number of the application
	public string VersionNumber
    {
        get => _versionNumber;
        set
        {
            if (string.Equals(_versionNumber, value, StringComparison.Ordinal))
                return;
            _versionNumber = value;
            OnPropertyChanged(nameof(VersionNumber));
        }
    }
    
    public bool ShowHiddenFeatures
    {
        get => _showHiddenFeatures;
        set
        {
            if (_showHiddenFeatures == value)
                return;
            _showHiddenFeatures = value;
            OnPropertyChanged(nameof(ShowHiddenFeatures));
        }
    }
    #endregion Properties

    #region Public Methods
    
    /// <summary>
    /// Refreshes the version text on each navigation to the page. It then clears the parameters and
    /// reopens the guard even if the refresh failed.
    /// </summary>
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        try
        {
            UpdateVersionNumber();
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
        finally
        {
            //Release the thread lock on the BackToSettingsCommand
            CanNavigate = true;

            parameters.Clear();
        }
    }
	
	/// <summary>
	/// Reloads the toggle list on every arrival at the page.
	/// </summary>
	public override void OnNavigatedTo()
	{
		UpdateFeatureToggles();
	}
	
	/// <summary>
	/// Reloads the toggle list when the app resumes, after the base handling.
	/// </summary>
	public override void OnResume(object recipient, OnResumeMessage sender)
	{
		base.OnResume(recipient, sender);
		
		UpdateFeatureToggles();
	}

    #endregion Public Methods
    #region Protected Methods

    /// <summary>
    /// The toast is built and shown on the main thread, and any failure there is logged rather than
    /// thrown to the caller.
    /// </summary>
    protected void ShowToast(string message, int duration = 5000)
    {
	    Logger.LogEvent("Executing ShowToast. Message: " + message);

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                // Show the notification
                var toastConfig = new Acr.UserDialogs.ToastConfig(message);
                toastConfig.SetDuration(duration);
                toastConfig.SetPosition(Acr.UserDialogs.ToastPosition.Top);
                toastConfig.Icon = "ic_small_danger_white";
                _dialogs.Toast(toastConfig);
                await Task.Delay(2000);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        });
    }
    #endregion Protected Methods
    #region Command Methods

    private void UpdateVersionNumber()
    {
	    Logger.LogEvent("Execute UpdateVersionNumber. Version: v:" + AppInfo.VersionString);
        try
        {
            // The preference defaults to true, so the environment overlay suffix appears until it
            // is switched off. The result is "v " plus the version string, and while the overlay
            // is shown a space and the configured EnvironmentOverlay follow it.
            VersionNumber =  Preferences.Get("ShowEnvironmentOverlay", true) ? "v " + AppInfo.VersionString + " " + PublicClientSingleton.Instance.DownstreamApiHelper.DownstreamApiConfig.EnvironmentOverlay : "v " + AppInfo.VersionString;
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
    }
	
	// This method handles the back to settings button being pressed.
     private async void BackToSettingsPage(object obj)
	 {
		Logger.LogEvent("User has pressed the back to settings button.");

        // A second tap while GoBackAsync is running is ignored. The finally block reopens the
        // guard after success or failure.
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {	
            	Logger.LogEvent("Navigating back from InfoPageViewModel");
                await NavigationService.GoBackAsync();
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
	
	/// <summary>
	/// Counts taps and acts on the fifth. A first tap sets the count to 1, and each tap less than
	/// 1000 ms after the previous one adds 1. When the count is already 4, the next tap acts and
	/// resets the sequence. For example, taps at 0, 400, 800, 1200 and 1600 ms reach counts 1 to 4,
	/// and the fifth tap toggles. A gap of 1000 ms or more restarts the count at 1.
	/// </summary>
	private void ExecuteHideShowEnvironmentOverlayCommand(object obj)
	{
		if (lastTap.HasValue)
		{
			if ((DateTime.Now - lastTap.Value).TotalMilliseconds < ToleranceInMs)
			{
				if (numberOfTaps == NumberOfTapsRequired - 1) // number of taps begins at 0 so 4 is the 5th time pressed
				{
					try
					{
						Logger.LogEvent("User has pressed the hide show environment overlay button. Changing shown status to: " + !Preferences.Get("ShowEnvironmentOverlay", true));
						// Reads the current value with the same default of true, then stores the
						// opposite. It sends ShowHideEnvironmentMessage with the new value so that
						// listeners can update.
						if (Preferences.Get("ShowEnvironmentOverlay", true))
						{
							Preferences.Set("ShowEnvironmentOverlay", false);
							// Notify the user about the change or have a toast show ot etc.
							ShowToast(LanguageResources.EnvironmentOverlayWillBeHiddenIfApplicable);
							// Send a message about the change
							IMessengerExtensions.Send(WeakReferenceMessenger.Default, new ShowHideEnvironmentMessage(false));
						}
						else
						{
							Preferences.Set("ShowEnvironmentOverlay", true);
							// Notify the user about the change or have a toast show ot etc.
							ShowToast(LanguageResources.EnvironmentOverlayWillShowIfApplicable);
							// Send a message about the change
							IMessengerExtensions.Send(WeakReferenceMessenger.Default, new ShowHideEnvironmentMessage(true));
						}
						// Runs after the preference is written so that the version text adds or
						// drops the overlay suffix to match.
						UpdateVersionNumber();
					}
					catch (Exception ex)
					{
						Logger.LogException(ex);
					}
                    finally
                    {
                        CanNavigate = true;
                    }
						
					// Reset the parameters
					numberOfTaps = 0;
					// The count returns to 0 and the timestamp is cleared, so the next tap counts
					// as a first tap again.
					lastTap = null;
				}
				else
				{
					numberOfTaps++;
					lastTap = DateTime.Now;
				}
			}
			else
			{
				// the user did not press in time reset the taps and start again
				numberOfTaps = 1;
				lastTap = DateTime.Now;
			}
		}
		else
		{
			// this is the first tap start the parameters
			numberOfTaps = 1;
			lastTap = DateTime.Now;
		}
	}
	
	/// <summary>
	/// Uses the same five-tap timing and shared counter as the environment overlay gesture. On the
	/// fifth tap it flips ShowHiddenFeatures instead of touching a preference.
	/// </summary>
	private void ExecuteFeatureTogglesCommand(object obj)
	{
		if (lastTap.HasValue)
		{
			if ((DateTime.Now - lastTap.Value).TotalMilliseconds < ToleranceInMs)
			{
				if (numberOfTaps == NumberOfTapsRequired - 1) // number of taps begins at 0 so 4 is the 5th time pressed
				{
					try
					{
						Logger.LogEvent("User has pressed the feature toggles button");
						
						ShowHiddenFeatures = !ShowHiddenFeatures;
					}
					catch (Exception ex)
					{
						Logger.LogException(ex);
					}
                    finally
                    {
                        CanNavigate = true;
                    }
						
					// Reset the parameters
					numberOfTaps = 0;
					lastTap = null;
				}
				else
				{
					numberOfTaps++;
					lastTap = DateTime.Now;
				}
			}
			else
			{
				// the user did not press in time reset the taps and start again
				numberOfTaps = 1;
				lastTap = DateTime.Now;
			}
		}
		else
		{
			// this is the first tap start the parameters
			numberOfTaps = 1;
			lastTap = DateTime.Now;
		}
	}

    // Populates the feature toggles with data from the feature toggles service.
	private async void UpdateFeatureToggles()
	{
		Logger.LogEvent("Executing UpdateFeatureToggles.");
		
		try
		{
			// Failures from the service are logged, and the previous list stays on screen.
			List<FeatureToggleGroup> toggles = await _featureTogglesService.GetAsync(true);
			
			// The whole collection is replaced, so bindings get a single FeatureToggles change
			// notification rather than per-item changes.
			FeatureToggles = new ObservableCollection<FeatureToggleGroup>(toggles);
		}
		catch (Exception ex)
		{
			Logger.LogException(ex);
		}
	}
	
	#endregion Command Methods
}
