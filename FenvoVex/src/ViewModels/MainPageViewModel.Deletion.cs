/*
 * Runs the main page's account and delete actions: starting a password reset, deleting the
 * selected notifications or a single notification, and removing a user from a hub. Each delete
 * first checks for internet access and then calls the API service. It then rewrites the matching
 * Akavache LocalMachine entry ("Notifications" or "HubUsers") so the cached list matches the
 * server. Notification deletes take items out of the bound Notifications collection before the API
 * call, and every method logs exceptions without rethrowing them. CanNavigate is a shared flag:
 * the password flow clears and restores it, and DeleteAllSelected sets it back to true when it
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using Acr.UserDialogs;
using Akavache;
using Camera.MAUI;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core.Extensions;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.MsalClient;
using FenvoVex.Resx;
using FenvoVex.Services;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace FenvoVex.ViewModels;

public partial class MainPageViewModel : BaseViewModel
{
    /// <summary>
    /// CanNavigate stops a second press from starting another reset while one is running, and the
    /// finally block clears that block whether the flow succeeds, is cancelled or throws.
    /// </summary>
    private async void ExecuteChangePasswordCommand(object obj)
    {
        Logger.LogEvent("User has pressed the change password button", this);
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                await PublicClientSingleton.Instance.ResetPasswordAsync();
            }
            catch (SystemBrowserNotAvailableException sys)
            {
                // This path covers devices without a browser that supports custom tabs: the user
                // sees a dialog instead of the reset page.
                Logger.LogEvent("User does not have browser with custom tabs - so popup", this);
                await ShowSimpleDialogMessage(_dialogMessages.ErrorLoggingInNoSystemBrowser);
            }
            catch (Exception excp)
            {
                // A user cancelling or denying access is expected, so those MSAL codes are not
                // logged. For a non-MSAL exception the cast gives null, which matches neither
                // code, so it is logged.
                if ((excp as Microsoft.Identity.Client.MsalException)?.ErrorCode != Microsoft.Identity.Client.MsalError.AuthenticationCanceledError && (excp as Microsoft.Identity.Client.MsalException)?.ErrorCode != Microsoft.Identity.Client.MsalError.AccessDenied)
                    Logger.LogException(excp, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }
    
    /// <summary>
    /// CanNavigate is set back to true on every exit, including when the device is offline, the
    /// list is null or nothing is selected.
    /// </summary>
    private async Task DeleteAllSelected()
    {
        Logger.LogEvent("Executing DeleteAllSelected", this);
        try
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (Notifications != null)
                {
                    // ToList takes a snapshot, because removing items from Notifications while
                    // enumerating a live Where query over it would break the enumeration.
                    var selectedNotificationsList = Notifications.Where(x => x.IsSelected).ToList();
                    if (selectedNotificationsList.Count > 0)
                    {
                        // The ids are wrapped in an anonymous object, but only the inner list is
                        // passed to the API.
                        var selectedNotificationIds = new
                        {
                            selectedNotificationIds = selectedNotificationsList.Select(x => x.Id).ToList(),
                        };

                        foreach (var item in selectedNotificationsList)
                           Notifications.Remove(item);

                        // Clears the selection counter text and leaves delete mode, because the
                        // selected items are gone from the list.
                        NotificationsSelected = $"0 {LanguageResources.SelectedNotifications}";
                        InDeleteMode = false;
                        HasNoNotifications = Notifications == null || Notifications.Count < 1;
                        UpdateMessageCountOnBadge();
                        Logger.LogEvent(
                            $"Calling API to delete multiple notifications. Number of Notifications: {selectedNotificationIds.selectedNotificationIds.Count}", this);
                        await _apiService.DeleteMultipleNotifications(selectedNotificationIds.selectedNotificationIds);
                        Logger.LogEvent("Successfully returned from API. Notifications deleted", this);
                        //Update local Akavache copy
                        var currentNotifications =
                            await BlobCache.LocalMachine.GetObject<List<Notification>>("Notifications").Catch(Observable.Return(new List<Notification>()));
                        if (currentNotifications == null)
                            currentNotifications = new List<Notification>();
                        // Removes the deleted items by id; for example, cached ids 1, 2, 3 with 2
                        // selected leave 1 and 3 stored.
                        currentNotifications.RemoveAll(x => selectedNotificationIds.selectedNotificationIds.Contains(x.Id));
                        await BlobCache.LocalMachine.InsertObject("Notifications", currentNotifications);
                        Logger.LogEvent("Local storage updated successfully. Notifications deleted", this);
                        
                        // When the flag is set, the list is reloaded from the server after the
                        // local update.
                        if (_refreshAfterCurrentAction)
                        {
                            GetNotifications(true);
                        }
                    }
                }
            }
        }
        catch (Exception incp)
        {
            Logger.LogException(incp, this);
        }
        finally
        {
            CanNavigate = true;
        }
    }

    /// <summary>
    /// Works on SelectedNotification and does nothing when it is null or there is no internet
    /// access.
    /// </summary>
    private async Task DeleteNotification()
    {
        Logger.LogEvent("Executing DeleteNotification", this);
        try
        {
            if (SelectedNotification != null)
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // The item leaves the visible list before the API call, so it stays removed
                    // locally even if the call throws.
                    Notifications.Remove(SelectedNotification);
                    HasNoNotifications = Notifications.Count < 1;
                    Logger.LogEvent($"Calling API to delete notification. Notification Id: {SelectedNotification?.Id}", this);
                    await _apiService.DeleteNotification(SelectedNotification.Id);
                    Logger.LogEvent($"Successfully deleted notification. Notification Id: {SelectedNotification?.Id}", this);
                    //Update local Akavache copy
                    var currentNotifications =
                        await BlobCache.LocalMachine.GetObject<List<Notification>>("Notifications").Catch(Observable.Return(new List<Notification>()));
                    if(currentNotifications == null)
                    currentNotifications = new List<Notification>();
                    // Keeps every cached entry whose id differs from the deleted notification's
                    // id.
                    currentNotifications = currentNotifications.Where(x => x.Id != SelectedNotification.Id).ToList();
                    await BlobCache.LocalMachine.InsertObject("Notifications", currentNotifications);
                    Logger.LogEvent($"Local storage updated successfully. Notification deleted. Notification Id: {SelectedNotification?.Id}", this);
                    UpdateMessageCountOnBadge();
                }
            }
        }
        catch (Exception err)
        {
            Logger.LogException(err, this);
        }
    }

    /// <summary>
    /// The local cache and display are changed only when the API reports success by returning true.
    /// </summary>
    private async Task DeleteUser(FenvoVex.Model.HubUser user)
    {
        try
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                Logger.LogEvent($"Calling API to delete user from hub. User Id: {user?.UserId} Hub Id: {user?.HubId}", this);
                var deleted = await _apiService.RemoveUserFromHub(user);
                if (deleted)
                {
                    Logger.LogEvent(
                        $"Successfully returned from API. User Id: {user?.UserId} Hub Id: {user?.HubId}", this);
                    //Update local Akavache copy
                    var currentUsers =
                        await BlobCache.LocalMachine.GetObject<List<HubUser>>("HubUsers").Catch(Observable.Return(new List<HubUser>()));
                    if (currentUsers == null)
                        currentUsers = new List<HubUser>();

                    // Counts the cached entries that belong to the same hub as the removed user.
                    var count = currentUsers.Count(x => x.HubId == user.HubId);
                    if (count <= 2)
                    {
                        // With two or fewer entries for the hub: removing a "Secondary" keeps only
                        // "Primary" entries, and removing anyone else keeps non-Primary entries
                        // that are not pending invitations. This filter runs over the whole cached
                        // list, not only this hub. Example: cached Primary A and Secondary B,
                        // removing B leaves [A].
                        currentUsers = currentUsers.Where( i => user.RoleName == "Secondary" ? i.RoleName == "Primary" : (i.RoleName != "Primary" && !i.IsPendingInvitation) ).ToList();
                    }
                    else
                    {
                        HubUser foundUser;
                        // An empty UserId means the entry is matched by phone number and hub. All
                        // pending invitations are then dropped, and foundUser was looked up before
                        // that filter, so a pending match is already gone and the later Remove
                        // finds nothing.
                        if (string.IsNullOrEmpty(user.UserId))
                        {
                            foundUser = currentUsers.FirstOrDefault(x => x.PhoneNumber == user.PhoneNumber && x.HubId == user.HubId);
                            currentUsers = currentUsers.Where(i => !i.IsPendingInvitation).ToList();
                        }
                        else
                        {
                            // A user with an id is matched by both UserId and HubId, so the same
                            // user in other hubs stays cached.
                            foundUser = currentUsers.FirstOrDefault(x => x.UserId == user.UserId && x.HubId == user.HubId);
                        }

                        if (foundUser != null)
                            currentUsers.Remove(foundUser);
                    }

                    await BlobCache.LocalMachine.InsertObject("HubUsers", currentUsers);
                    Logger.LogEvent($"Local storage updated successfully.", this);
                    // The display is rebuilt from the same list that was just written to the
                    // cache.
                    UpdateDisplay(currentUsers);
                }
                else
                {
                    Logger.LogEvent($"Hub user could not be deleted - API returned false. User Id: {user?.UserId} Hub Id: {user?.HubId}", this);
                }
            }
        }
        catch (Exception exc)
        {
            Logger.LogException(exc, this);
        }
    }
}
