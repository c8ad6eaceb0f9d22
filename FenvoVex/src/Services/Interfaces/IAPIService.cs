using FenvoVex.Common.Constants;
using FenvoVex.Model;
using FenvoVex.Model.TimeSeriesReports;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FenvoVex.Services.Interfaces
{
    /// <summary>
    /// Interface class used to make service calls to FenvoVex Cloud
    /// </summary>
    public interface IAPIService
    {
        /// <summary>
        /// Sync the AAD redux records with Brisaro Db
        /// </summary>
        Task<LogonResult> SyncUserDetails(AuthenticationResult ar);

        /// <summary>
        /// Async method to obtain hubs assigned to user's profile
        /// </summary>
        /// <returns>List of hub details</returns>
        Task<List<Hub>> GetHubs();

        /// <summary>
        /// Async method to obtain profiles assigned to user's profile
        /// </summary>
        /// <returns>List of profiles</returns>
        Task<List<UserHeatingProfile>> GetProfiles();

        /// <summary>
        /// Async method to delete a given profile for a user
        /// </summary>
        /// <param name="profileId">Identifier of the profile to be deleted</param>
        Task DeleteProfile(Guid profileId);

        /// <summary>
        /// Asynchronously verifies hub id and security code
        /// </summary>
        /// <param name="hubId">Mac address of the hub to be verified</param>
        /// <param name="securityCode">security code of the hub to be verified</param>
        /// <returns>returns result object stating whether the hub id and security code are valid</returns>
        Task<VerifyOrAddHubResult> VerifyHubIdAndCode(string hubId, string securityCode);

        /// <summary>
        /// Asks the cloud to enable remote control of the hub for a service engineer. The hub is
        /// identified by its id and security code, as in VerifyHubIdAndCode.
        /// </summary>
        Task<EnableRemoteControlResponse> EnableRemoteControlForServiceEngineer(string hubId, string securityCode);

        /// <summary>
        /// Asynchronously verifies appliance id and security code
        /// </summary>
        /// <returns>returns result object containing validity of hub with security code and appliance not having zone already assigned</returns>
        Task<VerifyOrAddApplianceResult> VerifyApplianceIdAndCode(string applianceId, string securityCode, string hubId);

        /// <summary>
        /// Adds an appliance to a hub. It returns the same result type as VerifyApplianceIdAndCode,
        /// so callers can handle both steps the same way.
        /// </summary>
        Task<VerifyOrAddApplianceResult> AddAppliance(AddApplianceRequest addApplianceRequest);

        /// <summary>
        /// Asynchronously checks if the hub is connected to the cloud of not
        /// </summary>
        /// <returns>returns true if the hub is connected to the cloud</returns>
        Task<bool> IsHubConnectedToCloud(string hubId);

        /// <summary>
        /// Asynchronously gets zones linked to the hub
        /// </summary>
        /// <returns>returns zones linked to the hub</returns>
        Task<List<Zone>> GetZonesForHub(string hubId);

        /// <summary>
        /// Gets a single zone, looked up by both hub id and zone id. Zone ids are passed together
        /// with their hub here, never on their own.
        /// </summary>
        Task<Zone> GetZone(string hubId, string zoneId);

        /// <summary>
        /// Asynchronously gets the list of timezones
        /// </summary>
        /// <returns>returns list of timezones</returns>
        Task<List<HubTimezone>> GetTimezones();

        /// <summary>
        /// Asynchronously registers a new hub and links to user
        /// </summary>
        /// <returns>returns VerifyOrAddHubResult with the status of operation</returns>
        Task<VerifyOrAddHubResult> RegisterNewHub(AddHubRequest addHubRequest);

        /// <summary>
        /// Asynchronously removes the user from the hub
        /// </summary>
        /// <returns>returns true if the user is removed from the hub</returns>
        Task<bool> RemoveUserFromHub(HubUser user);

        /// <summary>
        /// Copies one schedule onto several appliances in a single request. The response reports
        /// the outcome for the request as a whole.
        /// </summary>
        Task<CopyScheduleToAppliancesResponse> ApiCopyScheduleToAppliances(CopyScheduleToAppliancesRequest scheduleToAppliancesRequest);

        /// <summary>
        /// Async method to send invitations to other users to join a hub
        /// </summary>
        Task InviteUserToMultipleHubs(MultiHubInvitation invite);

        /// <summary>
        /// Async method to response to an invitation to activate hub user account
        /// </summary>
        Task<int> RespondToHubInvite(HubInvitationResponse invResponse);

        /// <summary>
        /// Async method to get the list of all User records for all Hubs associated with the given user
        /// </summary>
        Task<List<HubUser>> GetAllUsersForHubs();

        /// <summary>
        /// Gets the time of the hub's last telemetry. A null result means no date was returned, so
        /// callers must handle that case and not assume a value.
        /// </summary>
        Task<DateTime?> GetLastTelemDate(string hubId);

        /// <summary>
        /// Gets detail for one appliance, identified within the given hub.
        /// </summary>
        Task<ApplianceInfo> GetApplianceInfo(string hubId, string applianceId);

        /// <summary>
        /// Gets the notifications for the signed-in user. No user parameter is needed here.
        /// </summary>
        Task<List<Notification>> GetNotifications();

        /// <summary>
        /// Async method to mark a notification as read
        /// </summary>
        Task MarkNotificationRead(string notificationId);

        /// <summary>
        /// Async method to delete a notification
        /// </summary>
        Task DeleteNotification(string notificationId);

        /// <summary>
        /// Deletes several notifications in one call instead of calling DeleteNotification once per
        /// id.
        /// </summary>
        Task DeleteMultipleNotifications(List<string> notificationsIds);

        /// <summary>
        /// Async method to get unread notification count from the server 
        /// </summary>
        Task<int> GetUnreadNotificationCount();

        /// <summary>
        /// Counts only the unread notifications from the given date onward. The date is expected in
        /// UTC, as the parameter name states.
        /// </summary>
        Task<int> GetUnreadNotificationCountFromDate(DateTime fromUtcDate);

        /// <summary>
        /// Async method to register for push notifications
        /// </summary>
        /// <param name="pnsHandle">The registered device id</param>
        Task<string> RegisterForNotificationsAndGetRegistrationId(string registrationId, string pnsHandle);

        /// <summary>
        /// Async method to unregister for push notifications
        /// </summary>
        /// <param name="pnsHandle">The registered device id</param>
        Task UnregisterFromNotificationsByRegistrationId(string pnsHandle);

        /// <summary>
        /// Asynchronously creates new zone
        /// </summary>
        /// <returns>returns zone object if created successfully</returns>   
        Task<Zone> CreateZone(AddZoneRequest zoneToAdd);


        /// <summary>
        /// Hub and zone changes return different result types: an int status, a bool, or nothing at
        /// all. Callers must read each result by its own signature.
        /// </summary>
        Task<int> RemoveHub(HubParameter hubToRemove);
        Task<bool> RenameHub(RenameHubRequest renameHubRequest);
        Task UpdateZoneForAppliances(UpdateZoneForAppliancesRequest updateRequest);

        /// <summary>
        /// Removes the given zone
        /// </summary>
        /// <param name="zone">The zone to remove</param>
        Task DeleteZone(ZoneParameter zone);
        /// <summary>
        /// Zone updates take AddUpdateZoneRequest, while zone creation takes AddZoneRequest.
        /// </summary>
        Task UpdateZone(AddUpdateZoneRequest zone);
        Task DeleteAppliance(ApplianceParameter applianceParameter);
        Task EditProfile(EditProfileRequest request);
        Task UpdateAppliance(ApplianceParameter appliance);

        /// <summary>
        /// Both of these calls take a list of appliance ids that must all belong to the one hub
        /// passed in.
        /// </summary>
        Task<List<ApplianceOverview>> GetApplianceOverview(string hubId, List<string> applianceIds);

        Task<List<ServiceTestResult>> GetServiceTestSummary(string hubId, List<string> applianceIds);

        /// <summary>
        /// Sets the mode against of the appliances against supplied hub
        /// </summary>
        Task<bool> SetModeForAppliances(SetApplianceModeRequest setApplianceModeRequest);

        /// <summary>
        /// Sets the mode of the appliances with HWC mode against supplied hub
        /// </summary>
        Task<bool> SetModeForHWAppliances(SetApplianceModeRequest setApplianceModeRequest);

        /// <summary>
        /// Sets the mode of the appliances with HPW mode against supplied hub
        /// </summary>
        Task<bool> SetModeForHeatPumpHWAppliances(SetApplianceModeRequest setApplianceModeRequest);

        /// <summary>
        /// These hot-water setters reuse SetApplianceModeRequest. The bool result tells the caller
        /// whether the change succeeded.
        /// </summary>
        Task<bool> SetHWBoostTemperature(SetApplianceModeRequest setApplianceModeRequest);

        Task<bool> SetHWNormalTemperature(SetApplianceModeRequest setApplianceModeRequest);

        Task<bool> SetHWHygieneSettings(SetApplianceModeRequest setApplianceModeRequest);

        Task<bool> SetHeatPumpHWCHygieneSettings(SetApplianceModeRequest setApplianceModeRequest);

        /// <summary>
        /// The "Api" prefix is part of these member names and is kept as it stands.
        /// </summary>
        Task<bool> ApiSetApplianceSetpointTemperature(SetApplianceSetpointTemperatureRequest setApplianceSetpointTemperatureRequest);

        /// <summary>
        /// Standard appliances and heat pump hot-water appliances use separate request and result
        /// types for timer details and schedule updates.
        /// </summary>
        Task<ApplianceTimerModeDetails> ApiGetTimerModeDetailsForAppliance(GetTimerModeDetailsRequest getTimerModeDetailsRequest);

        /// <summary>
        /// Gets timer mode details for heat pump hot water appliance
        /// </summary>
        Task<HeatPumpHwcTimerModeDetails> ApiGetTimerModeDetailsForHeatPumpHwcAppliance(GetHeatPumpHwcTimerModeDetailsRequest getTimerModeDetailsRequest);

        Task ApiSetEcoStart(SetApplianceRequest setApplianceRequest);

        Task ApiSetOpenWindowDetection(SetApplianceRequest setApplianceRequest);

        Task ApiSetSetbackTemperature(SetApplianceSetbackTemperatureRequest setApplianceSetbackTemperatureRequest);

        Task ApiUpdateSchedulePeriods(ApplianceTimerModeRequest applianceTimerModeRequest);

        /// <summary>
        /// Creates or updates the periods of a profile. It returns the profile's Guid, which is the
        /// value DeleteProfile and similar calls expect.
        /// </summary>
        Task<Guid> AddOrUpdateProfilePeriodsWithAddEditProfileRequest(AddEditProfileRequest userHeatingProfileEditProfileRequest);
        Task ApiUpdateHeatPumpHwcSchedulePeriods(HeatPumpHwcTimerModeRequest heatPumpHwcTimerModeRequest);

        /// <summary>
        /// Returns an int status, not a bool, as do RemoveHub and TransferOwnership.
        /// </summary>
        Task<int> DeleteAccount();

        Task AcceptTermsAndConditions();

        /// <summary>
        /// Asynchronously adds or updates a mobile application record for the user.
        /// </summary>
        Task AddOrUpdateMobileAppUserRecord();

        /// <summary>
        /// Transfers ownership of a hub and returns an int status.
        /// </summary>
        Task<int> TransferOwnership(TransferOwnershipRequest transferRequest);

        /// <summary>
        /// Enabling service mode and reading its status both return a HubServiceMode. Disabling it
        /// returns only a bool.
        /// </summary>
        Task<HubServiceMode> EnableServiceMode(HubParameter hub);

        Task<bool> DisableServiceMode(HubParameter hub);

        Task<HubServiceMode> GetServiceModeStatus(HubParameter hub);

        /// <summary>
        /// Releases a hub from the user's registered hubs list.
        /// </summary>
        /// <param name="hubId">The hub ID.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task ReleaseHub(string hubId);

        /// <summary>
        /// There are two energy report calls, each with its own request and report type. The Tsi
        /// variant takes a per-hub request.
        /// </summary>
        Task<EnergyUsageReport> GetEnergyUsageReport(EnergyUsageReportRequest request);

        Task<TsiEnergyUsageReport> GetTsiEnergyUsageReport(TsiEnergyUsageReportRequestForHub request);

        Task<ApplyProfileToTimerResult> ApplyProfileToTimer(ApplyProfileToTimerRequest request);

        Task<bool> RenameProfile(RenameProfileRequest renameProfileRequest);


        /// <summary>
        /// Returns the minimum app version as a string. Callers must parse it before comparing
        /// versions.
        /// </summary>
        Task<string> GetMinimumAppVersionByMobileAppName();

        Task<List<Partner>> GetPartners();

        Task UpdateMarketingPreferences(UpdateMarketingPreferencesRequest request);

        Task UpdateUserPreferences(UpdateUserPreferencesRequest request);

        Task<User> GetUserDetails();

        /// <summary>
        /// Changing the phone number returns an updated UserContext, which callers can use to
        /// refresh their local state.
        /// </summary>
        Task<UserContext> UpdatePhoneNumber(string phoneNumber);

        Task<List<FeatureToggleGroup>> GetFeatureToggles();
    }
}
