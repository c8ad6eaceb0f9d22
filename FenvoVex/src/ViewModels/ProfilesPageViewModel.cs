/*
 * Shows the user's heating profiles from an Akavache cache kept under the "Profiles" key,
 * refreshes them from the API, and lists them sorted by name. Navigation parameters supply the
 * hub, appliance, zone and page mode, and can also start a load. Each profile's context dialog
 * offers three actions. Edit opens the details page. Rename checks the cached names, calls the API
 * and rewrites the cache. Delete asks for confirmation, calls the API and removes the cache entry.
 * Rename and delete both end with a forced refresh, and CanNavigate stops repeated taps while a
 * dialog or page is opening.
 */
namespace FenvoVex.ViewModels;
using Acr.UserDialogs;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows.Input;
using Command = Microsoft.Maui.Controls.Command;
using static FenvoVex.Common.Constants.MessengerTypes;
using Connectivity = Microsoft.Maui.Networking.Connectivity;
using NetworkAccess = Microsoft.Maui.Networking.NetworkAccess;

public class ProfilesPageViewModel : BaseViewModel
{
    readonly IAPIService _apiService;
    readonly DialogMessages _dialogMessages;
    /// <summary>
    /// Backing field for Appliance. ApplyQueryAttributes writes it directly, so that assignment
    /// raises no property-changed notification.
    /// </summary>
    Appliance _appliance;
    /// <summary>
    /// Set only from the "hubId" navigation parameter. In appliance mode it is passed on to
    /// ApplyProfileToPage; otherwise it only appears in log lines.
    /// </summary>
    string _hubId;
    /// <summary>
    /// Chooses which parameter set ExecuteApplyProfileToCommand sends. It keeps the enum's default
    /// value until a "mode" parameter arrives.
    /// </summary>
    ProfilePageMode mode;

    public ProfilesPageViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService, DialogMessages dialogMessages)
        : base(navigationService, popupService)
    {
        _apiService = apiService;
        _dialogMessages = dialogMessages;

		// The context and apply commands receive the tapped profile as the command parameter. The
		// details command takes no parameter and always opens a new, empty profile.
		OpenDialogProfileContextCommand = new Command(ExecutOpenDialogProfileContextCommand);
		RefreshProfilesCommand = new Command(ExecuteRefreshProfilesCommand);
		ApplyProfileToCommand = new Command(ExecuteApplyProfileToCommand);
		OpenProfileDetailsPageCommand = new Command(ExecuteOpenProfileDetailsPageCommand);
    }

    /// <summary>
    /// Each setter returns early on an equal value, so rebinding the same object raises no
    /// notification.
    /// </summary>
    public ICommand RefreshProfilesCommand { get => field; set { if (Equals(field, value)) return; field = value; OnPropertyChanged(nameof(RefreshProfilesCommand)); } }
    public ICommand OpenDialogProfileContextCommand { get => field; set { if (Equals(field, value)) return; field = value; OnPropertyChanged(nameof(OpenDialogProfileContextCommand)); } }
    public ICommand OpenProfileDetailsPageCommand { get => field; set { if (Equals(field, value)) return; field = value; OnPropertyChanged(nameof(OpenProfileDetailsPageCommand)); } }
    public ICommand ApplyProfileToCommand { get => field; set { if (Equals(field, value)) return; field = value; OnPropertyChanged(nameof(ApplyProfileToCommand)); } }


    public ObservableCollection<UserHeatingProfile> Profiles { get => field; set { if (Equals(field, value)) return; field = value; OnPropertyChanged(nameof(Profiles)); } }
    public UserHeatingProfile SelectedProfile { get => field; set { if (Equals(field, value)) return; field = value; OnPropertyChanged(nameof(SelectedProfile)); } }
    public Zone SelectedZone { get => field; set { if (Equals(field, value)) return; field = value; OnPropertyChanged(nameof(SelectedZone)); } }

    public bool IsRefreshing { get => field; set { if (field == value) return; field = value; OnPropertyChanged(nameof(IsRefreshing)); } }
    public bool HasNoProfiles { get => field; set { if (field == value) return; field = value; OnPropertyChanged(nameof(HasNoProfiles)); } }

	/// <summary>
	/// Unlike its neighbours, this property stores through SetProperty into the explicit _appliance
	/// field.
	/// </summary>
	public Appliance Appliance { get => _appliance; set { if (Equals(_appliance, value)) return; SetProperty(ref _appliance, value, nameof(Appliance)); } }
    /// <summary>
    /// Compared ordinally, so a change only in letter case still counts as a change and notifies.
    /// </summary>
    public string ProfileName { get => field; set { if (string.Equals(field, value, StringComparison.Ordinal)) return; field = value; OnPropertyChanged(nameof(ProfileName)); } }

	/// <summary>
	/// Every key is optional and read in a fixed order, and "loadProfiles" comes last so the hub,
	/// zone and appliance are already set when GetProfiles logs them. A value of false still loads,
	/// but then cache age decides whether the server is called. If a GetValue fails, for example a
	/// "zone" of the wrong type, the exception is logged and the keys after it are not read.
	/// </summary>
	public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
	{
		base.ApplyQueryAttributes(parameters);

        try
        {
			if (parameters.ContainsKey("appliance"))
			{
				_appliance = parameters.GetValue<Appliance>("appliance");
			}
			if (parameters.ContainsKey("hubId"))
			{
				_hubId = parameters.GetValue<string>("hubId");
			}
			if (parameters.ContainsKey("zone"))
			{
				SelectedZone = parameters.GetValue<Zone>("zone");
			}
			if (parameters.ContainsKey("mode"))
			{
				mode = parameters.GetValue<ProfilePageMode>("mode");
			}
			if (parameters.ContainsKey("loadProfiles"))
			{
				GetProfiles(parameters.GetValue<bool>("loadProfiles"));
			}
        }
        catch (Exception e)
        {
            Logger.LogException(e, this);
        }
        finally
        {
            // The dictionary is emptied whether or not a read failed. This stops the same
            // attributes from being applied again, with another load, if the page receives them a
            // second time.
            parameters.Clear();
        }
	}

    /// <summary>
    /// Bypasses the cache completely and does not write to it. Any failure, including having no
    /// internet, is only logged, and the current list stays as it is.
    /// </summary>
    public async Task GetProfilesFromServerAndUpdateDisplay()
    {
        Logger.LogEvent($"Executing {nameof(GetProfilesFromServerAndUpdateDisplay)}. Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId}", this);
		try
		{
            var profiles = await GetProfilesFromServer();
            Logger.LogEvent($"Successfully returned profiles from API. Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId}", this);

            UpdateDisplay(profiles);
		}
		catch (Exception e)
		{
            Logger.LogException(e, this);
		}
	}

	public async Task<List<UserHeatingProfile>> GetProfilesFromServer()
	{
        // Any state other than NetworkAccess.Internet, such as ConstrainedInternet, counts as
        // offline. GetAndFetchLatest also uses this method as its fetch function, so this
        // exception reaches GetProfiles' error callback.
        if (!(Connectivity.NetworkAccess == NetworkAccess.Internet))
        {
            throw new NoInternetException("No internet connection - cant get profiles from server");
        }

        Logger.LogEvent($"Calling API to get profiles from server. Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId}", this);
       
        return await _apiService.GetProfiles();
	}

    /// <summary>
    /// Any failure, including a false API result turned into an exception below, goes to
    /// HandleError with the rename error message.
    /// </summary>
    public async Task RenameProfile(Guid profileId, string profileName)
    {
        Logger.LogEvent($"Executing {nameof(RenameProfile)}. Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId}", this);
		try
		{
			var renameProfileRequest = new RenameProfileRequest();

            if (!(Connectivity.NetworkAccess == NetworkAccess.Internet))
			{
                throw new NoInternetException("No internet connection - cant rename profile from server");
            }

			renameProfileRequest.ProfileId = profileId;
			renameProfileRequest.ProfileName = profileName;

			var success = false;

			// The loading dialog covers only the API call; disposing it hides it before the cache
			// work starts.
			using (var progressDialog = _dialogs.Loading(LanguageResources.Saving))
			{
                Logger.LogEvent($"Calling API to rename profile {profileId}. Old Name {SelectedProfile?.ProfileName} New Name: {renameProfileRequest.ProfileName} Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId} ", this);

                success = await _apiService.RenameProfile(renameProfileRequest);
            }

			if (success)
			{
                Logger.LogEvent($"Profile renamed successfully. ProfileId: {profileId} Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId}", this);

                // Catch replaces a missing key or a failed read with an empty list. On an empty
                // cache, the rename therefore writes a one-entry list.
                var profiles = await Akavache.BlobCache.LocalMachine.GetObject<List<UserHeatingProfile>>("Profiles")
                               .Catch(Observable.Return(new List<UserHeatingProfile>()));

                // Covers the case where the cache held a stored null.
                if (profiles == null)
                { profiles = new List<UserHeatingProfile>(); }

                // The renamed profile goes back into the cache with its periods (a new object when
                // the cache did not hold it). The old entry is filtered out by Id so there is never
                // a duplicate.
                var profile = profiles.FirstOrDefault(x => x.Id == renameProfileRequest.ProfileId) ?? new UserHeatingProfile();
                profiles = profiles.Where(x => x.Id != renameProfileRequest.ProfileId).ToList();

				profile.Id = renameProfileRequest.ProfileId;
				profile.ProfileName = renameProfileRequest.ProfileName;

				profiles.Add(profile);

                // A null expiration stores the list with no expiry. GetProfiles judges its age by
                // the write time instead.
                await BlobCache.LocalMachine.InsertObject("Profiles", profiles, null);

                Logger.LogEvent($"Local storage updated successfully.", this);

                // A forced reload is needed so the list shows the new name. It also fetches the
                // server's list.
                ExecuteRefreshProfilesCommand(null);
            }
			else
			{
				throw new Exception($"Could not rename profile, response from api was false. Profile Id: {profileId} Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId}");
			}
        }
        catch (Exception e)
        {
            HandleError(e, nameof(RenameProfile), nameof(ProfilesPageViewModel), _dialogMessages.CouldNotRenameProfile);
        }
    }

    /// <summary>
    /// This is async void, so exceptions are caught here because no caller can observe them.
    /// currentDay is DayOfWeek as an int, with Sunday as 0, so a Wednesday sends 3.
    /// </summary>
    public async void ExecuteOpenProfileDetailsPageCommand()
	{
		Logger.LogEvent($"User has pressed the Add Profile button. Current Day {DateTime.Now.DayOfWeek} Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId}", this);

        try
        {
            var param1 = new Dictionary<string, object>
            {
                {"profile", new UserHeatingProfile() },
                {"currentDay", (int)DateTime.Now.DayOfWeek },
            };

            await NavigationService.NavigateAsync("ProfileDetailsPage", param1, true);
        }
        catch (Exception e)
        {
            Logger.LogException(e, this);
        }
    }

	/// <summary>
	/// GetProfiles only sets up the subscription and returns, so the finally resets IsRefreshing as
	/// soon as the load has started. The data arrives later through UpdateDisplay.
	/// </summary>
	public void ExecuteRefreshProfilesCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the refresh profiles button. Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId} ", this);
        try
        {
			IsRefreshing = true;
			GetProfiles(true);
        }
        catch (Exception e)
        {
            Logger.LogException(e, this);
        }
        finally
        {
            IsRefreshing = false;
        }
    }
        
    /// <summary>
    /// Passing force = true makes the expiry check always fetch from the server on resume. Fetch
    /// errors go to the subscription's error callback, not to this catch.
    /// </summary>
    public override void OnResume(object recipient, OnResumeMessage sender)
	{
		base.OnResume(recipient, sender);
		
        try
		{
            GetProfiles(true);
        }
        catch (Exception e)
        {
            HandleError(e, nameof(OnResume), nameof(ProfilesPageViewModel));
        }
    }

    async void ExecuteApplyProfileToCommand(object obj)
    {
        Logger.LogEvent($"User pressed the apply profile to {mode} button. Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId} Profile Id: {SelectedProfile?.Id}", this);
        // CanNavigate is cleared before the await so a second tap during navigation is ignored.
        // The finally restores it even if navigation throws.
        if (CanNavigate)
        {
            CanNavigate = false;

            try
            {
                // If the parameter is not a UserHeatingProfile, SelectedProfile becomes null and
                // null is passed to the next page.
                SelectedProfile = obj as UserHeatingProfile;

                // Appliance mode sends the hub and appliance; every other mode sends only the
                // zone.
                if (mode == ProfilePageMode.Appliance)
                {
                    var param = new Dictionary<string, object>
                    {
                        {"selectedProfile", SelectedProfile },
                        {"hubId", _hubId },
                        {"appliance", Appliance }
                    };

                    await NavigationService.NavigateAsync("ApplyProfileToPage", param, true);
                }
                else
                {
                    var param = new Dictionary<string, object>
                    {
                        {"selectedProfile", SelectedProfile },
                        {"zone", SelectedZone }
                    };

                    await NavigationService.NavigateAsync("ApplyProfileToPage", param, true);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// SelectedProfile is the profile chosen when the context dialog opened. If it is null, the
    /// dereference of SelectedProfile.Id throws and HandleError shows the delete error message.
    /// </summary>
    async Task DeleteProfile()
    {
        Logger.LogEvent($"Executing {nameof(DeleteProfile)}. Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId} Profile Id: {SelectedProfile?.Id}", this);
		try
		{
			if (!(Connectivity.NetworkAccess == NetworkAccess.Internet))
			{
				throw new NoInternetException("No internet connection - cant delete profiles from server");
			}

			using (var progressDialog = _dialogs.Loading(LanguageResources.Deleting))
			{
				Logger.LogEvent($"Calling Api to delete selected profile. Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId} Profile Id: {SelectedProfile?.Id}", this);

				await _apiService.DeleteProfile(SelectedProfile.Id);

				Logger.LogEvent($"Api returned successfully, profile deleted. Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId} Profile Id: {SelectedProfile?.Id}", this);
            }

            // As in RenameProfile, a missing or unreadable cache becomes an empty list, so
            // deleting still succeeds and writes an empty list.
            var profiles = await Akavache.BlobCache.LocalMachine.GetObject<List<UserHeatingProfile>>("Profiles")
                               .Catch(Observable.Return(new List<UserHeatingProfile>()));

            if(profiles == null)
			{	profiles = new List<UserHeatingProfile>(); }

			// Removes every entry with that Id. If the cache never held the profile, the list is
			// written back unchanged.
			profiles = profiles.Where(x => x.Id != SelectedProfile.Id).ToList();

			profiles = profiles.ToList();

			await BlobCache.LocalMachine.InsertObject("Profiles", profiles, null);

            Logger.LogEvent($"Local storage updated successfully. Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId} Profile Id: {SelectedProfile?.Id}", this);

            // Forces a server fetch, so the displayed list matches the server and not just the
            // edited cache.
            ExecuteRefreshProfilesCommand(null);
		}
        catch(Exception e)
        {
            HandleError(e, nameof(DeleteProfile), nameof(ProfilesPageViewModel), _dialogMessages.CouldNotDeleteProfile);
        }
    }

    /// <summary>
    /// GetAndFetchLatest first emits the cached list if one exists. When the predicate returns
    /// true, or nothing is cached, it then calls GetProfilesFromServer, caches the result and emits
    /// again. UpdateDisplay can therefore run twice for one call.
    /// </summary>
    void GetProfiles(bool force = false)
    {
        Logger.LogEvent($"Executing {nameof(GetProfiles)}. Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId}", this);

        try
        {
             BlobCache.LocalMachine.GetAndFetchLatest("Profiles", GetProfilesFromServer,
                offset =>
                {
                    // The offset is when the cache entry was written. An entry written 25 hours
                    // ago gives 25h > 24h, so the server is called; one written 2 hours ago with
                    // force false shows the cached list only.
                    var elapsed = DateTimeOffset.Now - offset;
					var isexpired = (force || elapsed > new TimeSpan(24, 0, 0) ); //24hrs

					return isexpired;
                })

            .Subscribe(profiles =>
            {
                UpdateDisplay(profiles);
            },
            err => HandleError(err, nameof(GetProfiles), nameof(ProfilesPageViewModel).ToString()));
        }
        catch (Exception e)
        {
            Logger.LogException(e, this);
        }
    }

    /// <summary>
    /// A new collection is assigned instead of changing the old one, so bindings receive a single
    /// property change. A null input shows an empty list.
    /// </summary>
    void UpdateDisplay(List<UserHeatingProfile> profiles)
    {
        Logger.LogEvent($"Executing {nameof(UpdateDisplay)}. Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId}", this);

		try
		{
			if(profiles != null)
			{
                // OrderBy uses the default string comparer, which is culture-aware and places null
                // names first.
                Profiles = new ObservableCollection<UserHeatingProfile>(profiles.OrderBy(p=> p.ProfileName));
			}
			else
			{
                Profiles = new ObservableCollection<UserHeatingProfile>();
			}

			// Profiles is never null at this point, so HasNoProfiles is true exactly when the list
			// is empty.
			HasNoProfiles = Profiles == null || Profiles.Count < 1;

            Logger.LogEvent($"Display updated successfully. Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId} Number of Profiles: {Profiles?.Count}", this);
        }
        catch (Exception e)
        {
            Logger.LogException(e, this);
        }
    }

    async void ExecutOpenDialogProfileContextCommand(object obj)
    {
        // The same guard as the apply command. It stays cleared until OpenProfileContext returns.
        if (CanNavigate)
        {
            CanNavigate = false;

            try
            {
                SelectedProfile = obj as UserHeatingProfile;
                
                Logger.LogEvent($"User pressed the open dialog profile context button. Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId} Profile Id: {SelectedProfile?.Id}", this);
                        
                await OpenProfileContext();
            }
            catch (Exception e)
            {
                Logger.LogException(e, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Builds three buttons, in the order edit, rename, delete. Their actions read SelectedProfile
    /// when they are tapped, not when the dialog is built.
    /// </summary>
    async Task OpenProfileContext()
    {
        Logger.LogEvent($"Executing {nameof(OpenProfileContext)}. Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId}", this);
		try
		{
			var contextDialogConfig = new DialogConfig();

			//List of Context Dialog Items 
			var dialogItems = new List<ButtonConfig>();

			var changeNameButton = new ButtonConfig 
            {
				Text = LanguageResources.EditProfile,
                ButtonAction = async () =>
                {
                    // Passes the existing profile object, unlike the add command, which passes a
                    // new one.
                    var param1 = new Dictionary<string, object>
                    {
                        {"profile", SelectedProfile },
                        {"currentDay", (int)DateTime.Now.DayOfWeek },
                    };

                    await NavigationService.NavigateAsync("ProfileDetailsPage", param1, true);
                }
            };

			dialogItems.Add(changeNameButton);

			var renameProfileButton = new ButtonConfig()
			{
				Text = LanguageResources.RenameProfile,
                ButtonAction = async () =>
                {
                    var entryText = string.Empty;

                    // The result is cast directly to string.
                    entryText = (string)await _popupService.ShowPopupAsync(new EntryDialog(LanguageResources.SaveProfile, LanguageResources.ProfileName, LanguageResources.Cancel, LanguageResources.SaveProfile, LanguageResources.ProfileName, false, true, false, 100));

                    // A null or empty result skips the rename entirely.
                    if (!string.IsNullOrEmpty(entryText))
                    {
                        var profiles = await Akavache.BlobCache.LocalMachine.GetObject<List<UserHeatingProfile>>("Profiles")
                                       .Catch(Observable.Return(new List<UserHeatingProfile>())) ?? new List<UserHeatingProfile>();

                        // Finds another profile already using the trimmed name. The match is
                        // case-sensitive and compares against the cached names as they are stored,
                        // so " Weekend " clashes with a cached "Weekend" but not with "weekend".
                        // The selected profile is excluded, so saving its own name again passes.
                        // Only the local cache is checked.
                        profiles = profiles.Where(x => x.Id != SelectedProfile.Id && x.ProfileName == (entryText as string).Trim()).ToList();

                        if (profiles.Count > 0)
                        {
                            Logger.LogEvent($"Profile name already exists. Profile Name: {entryText} Profile Id: {SelectedProfile.Id}", this);

                            await ShowSimpleDialogMessage(_dialogMessages.ProfileNameAlreadyExists);
                            return;
                        }

                        // The untrimmed entry is what is saved, even though the check above used
                        // the trimmed form. The change to SelectedProfile happens before the API
                        // call.
                        SelectedProfile.ProfileName = entryText as string;

                        await RenameProfile(SelectedProfile.Id, SelectedProfile.ProfileName);
                    }
                }
            };

			dialogItems.Add(renameProfileButton);

			var DeleteProfileButton = new ButtonConfig
			{
				Text = LanguageResources.DeleteProfile,
				ButtonAction = async () => 
				{
                    // Confirmation dialog: "No" has no action and only closes it, while "Yes" runs
                    // DeleteProfile and uses the primary style.
                    var DialogConfig = new DialogConfig(LanguageResources.DeleteProfile, LanguageResources.DeleteProfileDetail);

                    List<ButtonConfig> buttons = new List<ButtonConfig>
					{
						new()
						{
							Text = LanguageResources.No
						},
						new()
						{
							Text = LanguageResources.Yes,
							ButtonAction = async () =>
                            {
                                await DeleteProfile();
                            },
							ButtonStyle = EButtonStyleType.Primary
						}
					};

                    DialogConfig.Buttons = buttons;

                    await _popupService.ShowPopupAsync(new MessageDialog(DialogConfig));
				},
			};

			dialogItems.Add(DeleteProfileButton);

			//Set buttons of context menu
			contextDialogConfig.Buttons = dialogItems;

			//Display Context menu
			await _popupService.ShowPopupAsync(new ContextDialog(contextDialogConfig));
		}
        catch (Exception e)
        {
            Logger.LogException(e, this);
        }
    }
}
