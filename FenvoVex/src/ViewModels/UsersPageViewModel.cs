/*
 * View model for a page that lists the users of one hub, grouped under the hub's friendly name.
 * Navigation supplies the hub, and the page then shows the users cached under "HubUsers" in
 * Akavache's LocalMachine store, refetched from the API when forced or when the cache is older
 * than 24 hours. UpdateDisplay narrows every incoming list to the selected hub, uses the cached
 * "Hubs" list to decide which users may be deleted, sets role labels and rebuilds HubUsers.
 * Deleting asks for confirmation, calls the API, then rewrites the cache and the display.
 * CanNavigate lets only one delete or add-user action run at a time.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Disposables;
using Akavache;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Services.Interfaces;
using FenvoVex.Resx;
using Microsoft.Maui.Networking;
using FenvoVex.Common.Constants;
using CommunityToolkit.Mvvm.Messaging;
using FenvoVex.Views.Dialogs;

namespace FenvoVex.ViewModels;

public class UsersPageViewModel: BaseViewModel
{
	private readonly IAPIService _apiService;
	private ICommand _refreshUsersCommand;
	private ICommand _deleteUserCommand;
	private ICommand _navigateToAddUserCommand;
	private ObservableCollection<Grouping<string, HubUser>> _hubUsers;
	private bool _isRefreshing;
	private bool _hasNoUsers;
	private HubUser _selectedUser;
	private bool _hasPrimaryHubs;
	/// <summary>
	/// Set from the "hub" query parameter; UpdateDisplay and DeleteUser filter by its HubId, so it
	/// must be set before either runs.
	/// </summary>
	private Hub _selectedHub;

	public UsersPageViewModel(INavigationService navigationService,
		IAPIService apiService,
		IPopupService popupService)
		:base(navigationService,popupService)
	{
		_apiService = apiService;
		RefreshUsersCommand = new Command(ExecuteRefreshUsersCommand);
		DeleteUserCommand = new Command(ExecuteDeleteUserCommand);
		NavigateToAddUserCommand = new Command(LaunchAddUserToHubPage);
	}

	public ICommand RefreshUsersCommand 
	{
		get => _refreshUsersCommand;
		set
		{
			if (Equals(_refreshUsersCommand, value))
				return;

			_refreshUsersCommand = value;
			OnPropertyChanged(nameof(RefreshUsersCommand));
		}
	}

	public ICommand DeleteUserCommand 
	{
		get => _deleteUserCommand;
		set
		{
			if (Equals(_deleteUserCommand, value))
				return;
			
			_deleteUserCommand = value;
			OnPropertyChanged(nameof(DeleteUserCommand));
		}
	}

	public ICommand NavigateToAddUserCommand
	{
		get => _navigateToAddUserCommand;
		set
		{
			if (Equals(_navigateToAddUserCommand, value))
				return;
			
			_navigateToAddUserCommand = value;
			OnPropertyChanged(nameof(NavigateToAddUserCommand));
		}
	}

	public ObservableCollection<Grouping<string, HubUser>> HubUsers 
	{
		get => _hubUsers;
		set
		{
			if(Equals(_hubUsers, value))
				return;
			_hubUsers = value;
			OnPropertyChanged(nameof(HubUsers));
		}
	}

	public bool IsRefreshing
	{
		get => _isRefreshing;
		set
		{
			if (_isRefreshing == value)
				return;

			_isRefreshing = value;
			OnPropertyChanged(nameof(IsRefreshing));
		}
	}

	public bool HasNoUsers
	{
		get => _hasNoUsers;
		set
		{
			if (_hasNoUsers == value)
				return;

			_hasNoUsers = value;
			OnPropertyChanged(nameof(HasNoUsers));
		}
	}

	public HubUser SelectedUser
	{
		get => _selectedUser;
		set
		{
			if(Equals(_selectedUser, value))
				return;

			_selectedUser = value;
			OnPropertyChanged(nameof(SelectedUser));
		}
	}

	public bool HasPrimaryHubs
	{
		get => _hasPrimaryHubs;
		set
		{
			if (_hasPrimaryHubs == value)
				return;

			_hasPrimaryHubs = value;
			OnPropertyChanged(nameof(HasPrimaryHubs));
		}
	}

	public Hub SelectedHub
	{
		get => _selectedHub;
		set
		{
			if(Equals(_selectedHub, value))
				return;

			_selectedHub = value;
			OnPropertyChanged(nameof(SelectedHub));
		}
	}

	/// <summary>
	/// Errors are only logged because this is async void, and the passed dictionary is emptied in
	/// finally whether or not loading succeeded.
	/// </summary>
	public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
	{
		try
		{
			base.ApplyQueryAttributes(parameters);
			if (parameters.ContainsKey("hub"))
			{
				SelectedHub = parameters.GetValue<Hub>("hub");
				// Catch turns a missing key or failed read into an empty list, so the filter below
				// always has a list to work on.
				var hubUsers = await BlobCache.LocalMachine.GetObject<List<HubUser>>("HubUsers")
					.Catch(Observable.Return(new List<HubUser>()));
				var users = hubUsers.Where(h=>h.HubId == SelectedHub.HubId).ToList();
				HasPrimaryHubs = false; // we don't have hubs available YET, so set it to false and wait for OnResume for it to be fetched
				// The empty-state flag comes from cached data first, so the page can show it
				// before the server answers.
				HasNoUsers = users == null || users.Count < 1;
				// Forcing makes the predicate in GetUsersForHubs request server data even when the
				// cache is fresh.
				GetUsersForHubs(true);
			}
		}
		catch (Exception e)
		{
			Logger.LogException(e);
		}
		finally
		{
			parameters.Clear();
		}
	}

	/// <summary>
	/// Used as the fetch function for GetAndFetchLatest, so the NoInternetException thrown here
	/// reaches that subscription's error handler rather than the caller.
	/// </summary>
	public async Task<List<HubUser>> GetHubUsersFromServer()
	{
		if (Connectivity.NetworkAccess != NetworkAccess.Internet)
		{
			throw new NoInternetException("No internet");
		}

		Logger.LogEvent("Calling API get users for hub");
		var returnResults = await _apiService.GetAllUsersForHubs();
		Logger.LogEvent($"Successfully returned from API. Number of users. {returnResults?.Count}");
		return returnResults;
	}

	public void ExecuteRefreshUsersCommand(object obj)
	{
		Logger.LogEvent("User has pressed the refresh users button.");
		try
		{
			// GetUsersForHubs returns as soon as it has subscribed, so the finally clears
			// IsRefreshing almost at once; the subscription's success callback clears it again
			// when data arrives.
			IsRefreshing = true;
			GetUsersForHubs(true);
		}
		catch (Exception ex)
		{
			Logger.LogException(ex);
		}
		finally
		{
			IsRefreshing = false;
		}
	}
	
	/// <summary>
	/// Skips the cache entirely and reports any failure, including no internet, through
	/// HandleError.
	/// </summary>
	public async Task GetHubUsersFromServerAndUpdateDisplay()
	{
		Logger.LogEvent("Executing GetHubUsersFromServerAndUpdateDisplay.");
		try
		{
			var hubUsers = await GetHubUsersFromServer();
			UpdateDisplay(hubUsers);
		}
		catch (Exception ex)
		{
			HandleError(ex);
		}
	}

	public override void OnResume(object recipient, FenvoVex.Common.Constants.MessengerTypes.OnResumeMessage sender)
	{
		base.OnResume(recipient, sender);
		try
		{

			// Resuming always forces a server fetch, which also reloads data that may have changed
			// while the app was in the background.
			GetUsersForHubs(true);
			}
			catch (Exception e)
			{
				HandleError(e);
				
			}

	}

	/// <summary>
	/// Akavache's GetAndFetchLatest emits the cached list first, if there is one, then fetches and
	/// stores fresh data when the predicate holds, so the success callback can run twice. Example:
	/// with force false, a cache written 25 hours ago gives elapsed 25h &gt; 24h and is refetched,
	/// while one written 3 hours ago is only shown.
	/// </summary>
	private void GetUsersForHubs(bool force = false)
	{
		Logger.LogEvent("Executing GetUsersForHubs");

		Akavache.BlobCache.LocalMachine.GetAndFetchLatest(
				"HubUsers", GetHubUsersFromServer, offset => {
					var elapsed = DateTimeOffset.Now - offset;
					return force || elapsed > new TimeSpan(24, 0, 0);
				})
			.Subscribe(
				hubusers =>
				{
					IsRefreshing = false;
					UpdateDisplay(hubusers);
					Logger.LogEvent($"Successfully got users for hubs.  Number of users: {hubusers?.Count}");
				},
				err =>HandleError(err, nameof(HandleError), nameof(UsersPageViewModel)));
	}
	
	private void UpdateDisplay(List<HubUser> users)
	{
		try
		{
			Logger.LogEvent($"Executing {nameof(UpdateDisplay)}. Number of users: {users?.Count}");

			// only show users for the hub selected
			if (users != null)
			{
				// Server and cache lists hold users of every hub, so this narrows them to the
				// selected hub before labelling.
				users = users.Where(h => h.HubId == SelectedHub.HubId).ToList();
			}

			if (users != null && users.Count > 0)
			{
				// Wait blocks until the cached hub list is read; a missing key yields an empty
				// list, and then no user becomes deletable.
				var hubs = BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs")
					.Catch(Observable.Return(new List<Hub>())).Wait();

				if (hubs == null)
					hubs = new List<Hub>();

				// get the list of hubidmasters that are primary specific hubs.  
				var primaryHubIdMasters = hubs
					.Where(x => x.RoleName == "Primary")
					.Select(x => x.HubId).ToList();

				// Pending invitations are labelled InvitationSent and secondary users User. Either
				// one becomes deletable only when its hub is among the hubs the current account
				// holds as Primary. Anyone else is labelled Owner and keeps its existing
				// CanDelete.
				foreach (var user in users)
				{
					if (user.IsPendingInvitation)
					{
						if (primaryHubIdMasters.Contains(user.HubId))
						{
							user.CanDelete = true;
						}
						user.RoleType = LanguageResources.InvitationSent;
					}
					else if (user.RoleName == "Secondary")
					{
						if (primaryHubIdMasters.Contains(user.HubId))
						{
							user.CanDelete = true;
						}
						user.RoleType = LanguageResources.User;
					}
					else
					{
						user.RoleType = LanguageResources.Owner;
					}
				}

				// The two orderby clauses become OrderBy(LastName).OrderBy(RoleName). LINQ sorting
				// is stable, so users end up ordered by RoleName with LastName breaking ties.
				// Groups keep the order of their first member, and each group is keyed by
				// HubFriendlyName.
				var sorted = from user in users
					orderby user.LastName
					orderby user.RoleName
					group user by new { user.HubId, user.HubFriendlyName }
					into userGroup
					select new Grouping<string, HubUser>(userGroup.Key.HubFriendlyName,
						userGroup);

				HubUsers = new ObservableCollection<Grouping<string, HubUser>>(sorted);
			}
			else
			{
				HubUsers = new ObservableCollection<Grouping<string, HubUser>>();
			}

			Logger.LogEvent($"Successfully updated display. Number of users: {HubUsers?.Count}");

			try
			{
				// Checked after filtering, so users of other hubs do not hide the empty state.
				HasNoUsers = users == null || users.Count < 1;
			}
			catch (Exception e)
			{
				Logger.LogException(e);
			}

			Console.WriteLine(users);
		}
		catch (Exception e)
		{
			Logger.LogException(e);
		}
	}

	private async void ExecuteDeleteUserCommand(object obj)
	{
		// Shares the CanNavigate gate with the add-user command, so a second tap is ignored while
		// a popup or deletion is running.
		if (CanNavigate == false)
			return;

		CanNavigate = false;
		try
		{
			SelectedUser = obj as HubUser;
			Logger.LogEvent("User has pressed the delete user button. User Id: " + SelectedUser?.UserId);

			// The popup result is treated as a nullable bool; only an explicit true deletes, and
			// false or null counts as cancel.
			var result =
				(bool?)await _popupService.ShowPopupAsync(new DialogDeleteUser(SelectedUser));
			if (result.HasValue && result.Value)
			{
				try
				{
					IsRefreshing = true;
					CanNavigate = false;
					await DeleteUser(SelectedUser);
				}
				finally
				{
					IsRefreshing = false;
					CanNavigate = true;
				}
			}
		}
		catch (Exception e)
		{
			Logger.LogException(e);
		}
		finally
		{
			CanNavigate = true;
		}
	}

	private void HandleIsActiveFalse(object sender, EventArgs args)
	{
		
	}
	
	private async Task DeleteUser(HubUser user)
	{
		try
		{
			// Without internet it returns without telling the user, and the cache and display stay
			// unchanged.
			if (Connectivity.NetworkAccess != NetworkAccess.Internet)
			{
				return;
			}

			Logger.LogEvent("Calling API to delete user from hub. User Id: " + user?.UserId + " Hub Id: " + user?.HubId);
			var result = await _apiService.RemoveUserFromHub(user);
			
			
			if (result)
			{
				Logger.LogEvent("Successfully returned from API. User Id: " + user?.UserId + " Hub Id: " + user?.HubId);
				
				var hubUsers = await BlobCache.LocalMachine.GetObject<List<HubUser>>("HubUsers")
					.Catch(Observable.Return(new List<HubUser>()));
					
				if (hubUsers == null)
					hubUsers = new List<HubUser>();

				var userCount = hubUsers.Count(x => x.HubId == user.HubId);

				// With two or fewer cached users the hub itself is dropped from the cache.
				// Example: an owner and one member; removing the member removes both entries for
				// that HubId.
				if (userCount <= 2)
				{
					hubUsers = hubUsers.Where(x => x.HubId != user.HubId).ToList();
				}
				else
				{
					HubUser hubUser;
					// Invitations may have no UserId, so they are matched by Email. Every entry
					// with that email is filtered out, in any hub, before Remove runs.
					if (String.IsNullOrEmpty(user.UserId))
					{
						hubUser = hubUsers.FirstOrDefault(x => x.Email == user.Email && x.HubId == user.HubId);
						hubUsers = hubUsers.Where(x => x.Email != user.Email).ToList();
					}
					else
					{
						hubUser = hubUsers.FirstOrDefault(x => x.UserId == user.UserId && x.HubId == user.HubId);
					}

					if (hubUser != null)
						hubUsers.Remove(hubUser);
				}
			
				// Writing back keeps the next cached read consistent with the deletion until a
				// server fetch replaces it.
				await BlobCache.LocalMachine.InsertObject("HubUsers", hubUsers);
				Logger.LogEvent("Local storage updated successfully.");
				
				hubUsers = hubUsers.Where(h => h.HubId == SelectedHub.HubId).ToList();
				UpdateDisplay(hubUsers);
			}
			else
			{
				Logger.LogEvent("Hub user could not be deleted - API returned false. User Id: " + user?.UserId + " Hub Id: " + user?.HubId);
			}
		}
		catch (Exception e)
		{
			Logger.LogException(e);
		}
	}

	private async void LaunchAddUserToHubPage(object obj)
	{
		Logger.LogEvent("User has pressed the add user button.");

		if (CanNavigate == false)
			return;

		CanNavigate = false;
		try
		{
			Dictionary<string, object> param = new Dictionary<string, object>
			{
				{ "loadFromCache", true }
			};

			// The "loadFromCache" flag is passed to the AddUserToHub page, and CanNavigate is
			// released in finally once navigation completes or fails.
			await NavigationService.NavigateAsync("AddUserToHub", param, true);

		}
		catch (Exception e)
		{
			Logger.LogException(e);
		}
		finally
		{
			CanNavigate = true;
		}
	}
}
