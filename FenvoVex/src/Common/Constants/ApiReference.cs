/*
 * Holds the relative routes of the backend HTTP API as string constants, grouped by controller
 * segments such as Hubs, Zones, RemoteControl, UserHeatingProfile, Identity, Notification,
 * Appliances, Reports and FeatureToggles. Three routes carry a HubId query placeholder that
 * callers fill with string.Format before sending. The rest are bare paths. No state is shared and
 * no call order applies; callers join each path to a base address themselves.
 */
namespace FenvoVex.Common.Constants
{
	/// <summary>
	/// Every member is a const, so each value is copied into any assembly that references it when
	/// that assembly is compiled; changing a route here takes effect in another assembly only after
	/// that assembly is rebuilt.
	/// </summary>
	public class ApiReference
	{
        /// <summary>
        /// Each path starts with a slash, so under standard relative URI resolution it replaces any
        /// path on the base address and keeps only the scheme and host.
        /// </summary>
        public const string ApiHubGetUserHubs = "/api/Hubs/GetUserHubs";
        public const string ApiHubGetServiceUserHubs = "/api/Hubs/GetServiceUserHubs";
        /// <summary>
        /// Differs from ApiHubGetUserHubs only by its suffix, so the two are separate server
        /// endpoints and must not be swapped.
        /// </summary>
        public const string ApiHubGetUserHubsWithoutCheckingConnectionState = "/api/Hubs/GetUserHubsWithoutCheckingConnectionState";
        public const string ApiHubGetServiceUserHubsWithoutCheckingConnectionState = "/api/Hubs/GetServiceUserHubsWithoutCheckingConnectionState";
        /// <summary>
        /// Format with the hub id before use, for example
        /// string.Format(ApiGetZonesAndAppliancesForHubId, 42) gives
        /// /api/Zones/GetZonesAndAppliancesForHubId?HubId=42; the value is inserted verbatim, so an
        /// id containing spaces or &amp; would need escaping first.
        /// </summary>
        public const string ApiGetZonesAndAppliancesForHubId = "/api/Zones/GetZonesAndAppliancesForHubId?HubId={0}";
        /// <summary>
        /// Has no placeholder, so string.Format with an argument returns this path unchanged.
        /// </summary>
        public const string ApiGetZone = "/api/Zones/GetZone";
        public const string ApiHubVerifyHubIdAndCode = "/api/Hubs/VerifyHubIdAndCode";
        public const string ApiEnableRemoteControlForServiceEngineer = "/api/Hubs/DCEnableRemoteControlForServiceEngineer";
        public const string ApiRemoveHub = "/api/Hubs/RemoveHubMapping";
        public const string ApiRenameHub = "/api/Hubs/RenameHub";
        public const string ApiCopyScheduleToAppliances = "/api/RemoteControl/CopyScheduleToAppliances";
        public const string ApiGetProfiles = "/api/UserHeatingProfile/GetProfiles";
        public const string ApiDeleteProfile = "/api/UserHeatingProfile/DeleteProfile";
        /// <summary>
        /// Same placeholder rule as ApiGetZonesAndAppliancesForHubId, so a hub id of 7 yields
        /// /api/Hubs/IsHubConnectedToCloud?HubId=7.
        /// </summary>
        public const string ApiIsHubConnectedToCloud = "/api/Hubs/IsHubConnectedToCloud?HubId={0}";
        public const string ApiApplyProfileToTimer = "/api/UserHeatingProfile/ApplyProfileToTimer";
        public const string ApiApplianceControlCommand = "/api/RemoteControl/ContactAppliance";
        public const string ApiAddOrUpdateProfilePeriodsWithAddEditProfileRequest = "/api/UserHeatingProfile/AddOrUpdateProfilePeriodsWithAddEditProfileRequest";
        public const string ApiRenameProfile = "/api/UserHeatingProfile/RenameProfile";
        /// <summary>
        /// The route segment is RegisterNewUserReturnHubsAndSites, not RegisterNewUser as the
        /// constant name reads.
        /// </summary>
        public const string ApiUsersRegisterNewUser = "/api/Identity/RegisterNewUserReturnHubsAndSites";
        public const string ApiHubFetchTimezoneDetails = "/api/Hubs/FetchTimezoneDetails";
        public const string ApiRegisterNewHub = "/api/Hubs/DCNewHubRegistration";
        public const string ApiUsersGetUserContext = "/api/Identity/GetUserContext";
        public const string ApiTranferOwnership = "/api/Hubs/TransferOwnership";
        public const string ApiEnableServiceMode = "/api/Hubs/EnableServiceModeForHub";
        public const string ApiDisableServiceMode = "/api/Hubs/DisableServiceModeForHub";
        public const string ApiGetServiceModeStatus = "/api/Hubs/GetServiceModeStatusForHub";
        public const string ApiReleaseHub = "/api/Hubs/ReleaseHub";
        public const string ApiGetNotifications = "/api/Notification/GetNotifications";
        public const string ApiGetUnreadNotificationCount = "/api/Notification/GetUnreadInAppNotificationCount";
        public const string ApiGetUnreadNotificationCountFromDate = "/api/Notification/GetUnreadInAppNotificationCountFromDate";
        public const string ApiMarkNotificationAsRead = "/api/Notification/MarkNotificationAsRead";
        public const string ApiDeleteSingleNotification = "/api/Notification/DeleteInAppNotification";
        public const string ApiDeleteNotifications = "/api/Notification/DeleteInAppNotifications";
        public const string ApiDeleteAllNotifications = "/api/Notification/ClearInAppNotifications";
        public const string ApiAcceptOrRejectHubInvitation = "/api/Hubs/AcceptRejectInvitationToHub";
        public const string ApiUnregisterFromNotificationsByRegistrationId = "/api/Notification/UnregisterFromNotificationsByRegistrationId";
        public const string ApiRegisterForNotificationsAndGetRegistrationId = "/api/Notification/RegisterForNotificationsAndGetRegistrationId";
        public const string ApiInviteUserToMultipleHubs = "/api/Hubs/InviteUserToMultipleHubs";
        public const string ApiRemoveUserFromHub = "/api/Hubs/RemoveUserFromHub";
        public const string ApiGetAllUsersForHubs = "/api/Hubs/GetAllUsersForHubs";
        /// <summary>
        /// string.Format throws FormatException if no argument is supplied for the {0} placeholder.
        /// </summary>
        public const string ApiGetLastTelemDate = "/api/Hubs/GetLastTelemDateForHub?HubId={0}";
        public const string ApiCreateZone = "/api/Zones/CreateNewZone";
        public const string ApiDeleteZone = "/api/Zones/DeleteZone";
        public const string ApiUpdateZone = "/api/Zones/UpdateZone";
        public const string ApiUpdateZoneForAppliances = "/api/Zones/UpdateZoneForAppliances";
        public const string ApiVerifyApplianceIdAndCode = "/api/Appliances/VerifyApplianceIdAndCode";
        public const string ApiAddAppliance = "/api/Appliances/AddAppliance";
        public const string ApiGetApplianceOverview = "/api/RemoteControl/GetApplianceOverview";
        public const string ApiSetApplianceMode = "/api/RemoteControl/SetApplianceMode";
        /// <summary>
        /// Constant names end in HW while the route segments end in Hwc, so search for the Hwc
        /// spelling when matching these to server actions.
        /// </summary>
        public const string ApiSetApplianceModeHW = "/api/RemoteControl/SetApplianceModeHwc";
        public const string ApiSetApplianceModeHeatPumpHW = "/api/RemoteControl/SetApplianceModeHeatPumpHwc";
        public const string ApiSetBoostTemperatureHW = "/api/RemoteControl/SetBoostTemperatureHwc";
        public const string ApiSetNormalTemperatureHW = "/api/RemoteControl/SetNormalTemperatureHwc";
        public const string ApiSetHygieneSettingsHW = "/api/RemoteControl/SetHygieneSettingsHwc";
        public const string ApiSetHygieneSettingsHeatPumpHwc = "/api/RemoteControl/SetHygieneSettingsHeatPumpHwc";
        public const string ApiSetApplianceSetpointTemperature = "/api/RemoteControl/SetApplianceSetpointTemperature";
        public const string ApiGetTimerModeDetailsForAppliance = "/api/RemoteControl/GetTimerModeDetailsForAppliance";
        public const string ApiGetTimerModeDetailsForHeatPumpHwcAppliance = "/api/RemoteControl/ApiGetTimerModeDetailsForHeatPumpHwcAppliance";
        public const string ApiGetApplianceInfo = "/api/RemoteControl/GetApplianceInfo";
        public const string ApiSetEcoStart = "/api/RemoteControl/SetEcoStart";
        public const string ApiSetOpenWindowDetection = "/api/RemoteControl/SetOpenWindowDetection";
        public const string ApiSetSetbackTemperature = "/api/RemoteControl/SetSetbackTemperature";
        /// <summary>
        /// The constant name and the route differ: this posts to SetTimerMode.
        /// </summary>
        public const string ApiUpdateSchedulePeriods = "/api/RemoteControl/SetTimerMode";
        /// <summary>
        /// Heat pump hot water schedules use this separate route rather than SetTimerMode.
        /// </summary>
        public const string ApiUpdateHeatPumpHwcSchedulePeriods = "/api/RemoteControl/UpdateHeatPumpHwcSchedulePeriods";
        public const string ApiDeleteAppliance = "/api/Appliances/DeleteAppliance";
        public const string ApiUpdateAppliance = "/api/Appliances/UpdateAppliance";
        public const string ApiDeleteUser = "/api/Identity/DeleteUser";
        public const string ApiEditProfile = "/api/Identity/EditProfile";
        public const string ApiAcceptTermsAndConditions = "/api/Identity/AcceptTermsAndConditions";
        public const string ApiAddOrUpdateMobileAppUserRecord = "/api/Identity/AddOrUpdateMobileAppUserRecord";
        public const string ApiGetMinimumAppVersionByMobileAppName = "/api/Identity/GetMinimumAppVersionByMobileAppName";
        public const string ApiUpdateMarketingPreferences = "/api/Identity/UpdateMarketingPreferences";
        public const string ApiUpdateUserPreferences = "/api/Identity/UpdateUserPreferences";
        public const string ApiUpdatePhoneNumber = "/api/Identity/UpdatePhoneNumber";
        public const string ApiGetServiceTestSummary = "/api/RemoteControl/GetServiceTestSummary";
        public const string ApiGetPartners = "/api/Identity/GetPartners";
        public const string ApiGetEnergyUsageReportData = "/api/Reports/GetEnergyUsageReportData";
        public const string ApiGetTsiEnergyUsageReportData = "/api/Reports/GetTsiEnergyReportDataForHub";
        /// <summary>
        /// New routes follow the same /api/Controller/Action form, with {0} added only where a
        /// query value is formatted in.
        /// </summary>
        public const string ApiGetFeatureToggles = "/api/FeatureToggles/GetFeatureToggles";

    }
}
