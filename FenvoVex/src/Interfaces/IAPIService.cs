/*
 * Declares the asynchronous backend operations the app needs. These cover syncing the signed-in
 * user from an MSAL AuthenticationResult, and listing, registering and removing hubs. They also
 * cover managing zones, appliances, hub users, invitations and notifications, and setting
 * appliance modes, temperatures and schedules. Every member returns a Task, so callers await each
 * call. Requests travel as model objects, and several calls name their hub by a string id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FenvoVex.Model;
using Microsoft.Identity.Client;

namespace FenvoVex.Interfaces
{
    public interface IAPIService
    {
        /// <summary>
        /// Needs the AuthenticationResult from an MSAL sign-in, so it follows token acquisition.
        /// </summary>
        Task<LogonResult> SyncUserDetails(AuthenticationResult ar);

        Task<List<Hub>> GetHubs();

        /// <summary>
        /// Shares VerifyOrAddHubResult with RegisterNewHub, so verifying and registering hubs yield
        /// the same result shape.
        /// </summary>
        Task<VerifyOrAddHubResult> VerifyHubIdAndCode(string hubId, string securityCode);

        Task<EnableRemoteControlResponse> EnableRemoteControlForServiceEngineer(string hubId, string securityCode);

        /// <summary>
        /// Shares VerifyOrAddApplianceResult with AddAppliance, and verification also needs the
        /// hub's id.
        /// </summary>
        Task<VerifyOrAddApplianceResult> VerifyApplianceIdAndCode(string applianceId, string securityCode, string hubId);

        Task<VerifyOrAddApplianceResult> AddAppliance(AddApplianceRequest addApplianceRequest);

        Task<bool> IsHubConnectedToCloud(string hubId);

        Task<List<Zone>> GetZonesForHub(string hubId);

        Task<Zone> GetZone(string hubId, string zoneId);

        /// <summary>
        /// Like SyncUserDetails, this takes the AuthenticationResult explicitly.
        /// </summary>
        Task<User> GetUserDetails(AuthenticationResult ar);

        Task<List<HubTimezone>> GetTimezones();

        Task<VerifyOrAddHubResult> RegisterNewHub(AddHubRequest addHubRequest);

        Task<bool> RemoveUserFromHub(HubUser user);

        Task InviteUserToMultipleHubs(MultiHubInvitation invite);

        /// <summary>
        /// RespondToHubInvite, RemoveHub, DeleteAccount and TransferOwnership return an int rather
        /// than a bool. The implementation defines what that int means.
        /// </summary>
        Task<int> RespondToHubInvite(HubInvitationResponse invResponse);

        Task<List<HubUser>> GetAllUsersForHubs();

        Task<List<Notification>> GetNotifications();

        Task MarkNotificationRead(string notificationId);

        Task DeleteNotification(string notificationId);

        Task DeleteMultipleNotifications(List<string> notificationsIds);

        Task<int> GetUnreadNotificationCount();

        /// <summary>
        /// Takes an existing registration id plus the platform push handle and returns a
        /// registration id. Unregistering takes only the handle.
        /// </summary>
        Task<string> RegisterForNotificationsAndGetRegistrationId(string registrationId, string pnsHandle);

        Task UnregisterFromNotificationsByRegistrationId(string pnsHandle);

        Task<Zone> CreateZone(AddZoneRequest zoneToAdd);

        Task<int> RemoveHub(HubParameter hubToRemove);

        Task<bool> RenameHub(RenameHubRequest renameHubRequest);

        Task UpdateZoneForAppliances(UpdateZoneForAppliancesRequest updateRequest);

        Task DeleteZone(ZoneParameter zone);

        Task UpdateZone(Zone zone);

        Task DeleteAppliance(ApplianceParameter applianceParameter);

        Task UpdateAppliance(ApplianceParameter appliance);

        /// <summary>
        /// The overview and service test summary calls both take a hub id plus a list of appliance
        /// ids, so one call covers several appliances.
        /// </summary>
        Task<List<ApplianceOverview>> GetApplianceOverview(string hubId, List<string> applianceIds);

        Task<List<ServiceTestResult>> GetServiceTestSummary(string hubId, List<string> applianceIds);

        Task<bool> SetModeForAppliances(SetApplianceModeRequest setApplianceModeRequest);

        /// <summary>
        /// The HW mode, boost, normal temperature and hygiene setters all reuse
        /// SetApplianceModeRequest and return bool.
        /// </summary>
        Task<bool> SetModeForHWAppliances(SetApplianceModeRequest setApplianceModeRequest);

        Task<bool> SetHWBoostTemperature(SetApplianceModeRequest setApplianceModeRequest);

        Task<bool> SetHWNormalTemperature(SetApplianceModeRequest setApplianceModeRequest);

        Task<bool> SetHWHygieneSettings(SetApplianceModeRequest setApplianceModeRequest);

        Task<bool> ApiSetApplianceSetpointTemperature(SetApplianceSetpointTemperatureRequest setApplianceSetpointTemperatureRequest);

        // get/update appliance timer mode details
        Task<ApplianceTimerModeDetails> ApiGetTimerModeDetailsForAppliance(GetTimerModeDetailsRequest getTimerModeDetailsRequest);

        /// <summary>
        /// HeatPumpHwc appliances have their own timer detail and schedule update types, the latter
        /// used by ApiUpdateHeatPumpHwcSchedulePeriods.
        /// </summary>
        Task<HeatPumpHwcTimerModeDetails> ApiGetTimerModeDetailsForHeatPumpHwcAppliance(GetHeatPumpHwcTimerModeDetailsRequest getTimerModeDetailsRequest);

        Task ApiSetEcoStart(SetApplianceRequest setApplianceRequest);

        Task ApiSetOpenWindowDetection(SetApplianceRequest setApplianceRequest);

        Task ApiSetSetbackTemperature(SetApplianceSetbackTemperatureRequest setApplianceSetbackTemperatureRequest);

        Task ApiUpdateSchedulePeriods(ApplianceTimerModeRequest applianceTimerModeRequest);

        Task ApiUpdateHeatPumpHwcSchedulePeriods(HeatPumpHwcTimerModeRequest heatPumpHwcTimerModeRequest);

        Task<int> DeleteAccount();

        Task AcceptTermsAndConditions();

        Task<int> TransferOwnership(TransferOwnershipRequest transferRequest);

        /// <summary>
        /// Enabling service mode and querying its status return a HubServiceMode, while disabling
        /// it returns only a bool.
        /// </summary>
        Task<HubServiceMode> EnableServiceMode(HubParameter hub);

        Task<bool> DisableServiceMode(HubParameter hub);

        Task<HubServiceMode> GetServiceModeStatus(HubParameter hub);

        Task ReleaseHub(string hubId);

        Task<EnergyUsageReport> GetEnergyUsageReport(EnergyUsageReportRequest hub);
    }
}
