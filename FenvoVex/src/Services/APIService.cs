using FenvoVex.Common;
using FenvoVex.Common.Constants;
using FenvoVex.Model;
using FenvoVex.Services.Interfaces;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FenvoVex.Model.TimeSeriesReports;
using Plugin.BLE.Abstractions.Extensions;
using System;
using Microsoft.Maui.Storage;
using System.Net.Http;
using FenvoVex.Common.Util;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace FenvoVex.Services
{
    /// <summary>
    /// API CLient HTTP client providing get and post requests to the FenvoVex server.
    /// </summary>
    public class APIService : IAPIService
    {
        /// <summary>
        /// The secure client is used for signed-in calls, while the guest client below serves the
        /// calls that go through guest mode.
        /// </summary>
        private readonly IClient _client;
        private readonly IGuestClient _guestClient;

        public APIService(IClient client, IGuestClient guestClient)
        {
            _client = client;
            _guestClient = guestClient;
        }

        /// <summary>
        /// Sync user details.
        /// </summary>
        /// <returns>The user details.</returns>
        public async Task<LogonResult> SyncUserDetails(AuthenticationResult ar)
        {
            // Takes the authentication result directly, rather than relying on the client's own
            // token state, so it can run straight after sign-in.
            return await _client.GetSecureAsync<LogonResult>($"/api/Identity/RegisterNewUserReturnHubsAndSites", ar, false);
        }

        /// <summary>
        /// Gets the hubs for sidebar.
        /// </summary>
        /// <returns>The hubs for sidebar.</returns>
        public async Task<List<Hub>> GetHubs()
        {
            // When this preference is true, the "WithoutCheckingConnectionState" endpoints are
            // used. Each hub's connection status is then set from the same flag below. If the
            // preference has never been set, it defaults to false.
            var connStateByTelem = Preferences.Get("ShowConnectionStateByTelem", false);
            List<Hub> hubsToReturn;
            // Service users and ordinary users get hubs from different endpoints. This cast
            // assumes Application.Current is the App type, and it throws if it is anything else.
            if ((Application.Current as App).UserIsService)
            {
                // Both branches pass the same timeout value (50000) and false as the last
                // argument, as the other GET calls in this class do.
                hubsToReturn = await _client.GetSecureAsync<List<Hub>>(connStateByTelem ? $"/api/Hubs/GetServiceUserHubsWithoutCheckingConnectionState" : $"/api/Hubs/GetServiceUserHubs", 50000, false);
            }
            else
            {
                hubsToReturn = await _client.GetSecureAsync<List<Hub>>(connStateByTelem ? $"/api/Hubs/GetUserHubsWithoutCheckingConnectionState" : $"/api/Hubs/GetUserHubs", 50000, false);
            }

            // This sets every hub's connection status with the same flag that picked the endpoint,
            // so the two never disagree within one call.
            foreach (Hub hub in hubsToReturn)
            {
                hub.SetConnectionStatus(connStateByTelem);
            }

            return hubsToReturn;
        }

        /// <summary>
        /// Verifies the hub identifier and code.
        /// </summary>
        /// <param name="hubId">The hub identifier.</param>
        /// <param name="securityCode">The security code.</param>
        /// <returns>The verifiy hub result.</returns>
        public async Task<VerifyOrAddHubResult> VerifyHubIdAndCode(string hubId, string securityCode)
        {
            // The parameters are sent as a JSON body in a POST, so the security code is not placed
            // in the URL.
            var parms = JsonConvert.SerializeObject(new HubParameter
            {
                HubId = hubId,
                SecurityCode = securityCode
            });

            return await _client.PostSecureAsync<VerifyOrAddHubResult>($"/api/Hubs/VerifyHubIdAndCode", parms, 50000);
        }

        /// <summary>
        /// Enables the remote control for service engineer.
        /// </summary>
        /// <param name="hubId">The hub identifier.</param>
        /// <param name="securityCode">The security code.</param>
        /// <returns>The enable remote control response.</returns>
        public async Task<EnableRemoteControlResponse> EnableRemoteControlForServiceEngineer(string hubId, string securityCode)
        {
            // Uses the same HubParameter shape as VerifyHubIdAndCode, but posts to a different
            // endpoint that enables remote control for a service engineer.
            var parms = JsonConvert.SerializeObject(new HubParameter
            {
                HubId = hubId,
                SecurityCode = securityCode
            });

            return await _client.PostSecureAsync<EnableRemoteControlResponse>($"/api/Hubs/DCEnableRemoteControlForServiceEngineer", parms, 50000);
        }

        /// <summary>
        /// Verifies the appliance identifier and code.
        /// </summary>
        /// <param name="applianceId">The appliance identifier.</param>
        /// <param name="securityCode">The security code.</param>
        /// <param name="hubId">The hub identifier.</param>
        /// <returns>The verifiy appliance result.</returns>
        public async Task<VerifyOrAddApplianceResult> VerifyApplianceIdAndCode(string applianceId, string securityCode, string hubId)
        {
            // The hub id goes into the body together with the appliance id and its code.
            var parms = JsonConvert.SerializeObject(new ApplianceParameter
            {
                ApplianceId = applianceId,
                HubId = hubId,
                SecurityCode = securityCode
            });

            return await _client.PostSecureAsync<VerifyOrAddApplianceResult>($"/api/Appliances/VerifyApplianceIdAndCode", parms, 50000);
        }

        /// <summary>
        /// Get all hubs mapped to this user or user is invited to
        /// </summary>
        /// <returns>The hubs mapped to the user.</returns>
        public async Task<List<HubUser>> GetAllUsersForHubs()
        {
            return await _client.GetSecureAsync<List<HubUser>>($"/api/Hubs/GetAllUsersForHubs", 50000, false);
        }

        /// <summary>
        /// Adds an appliance to a hub.
        /// </summary>
        /// <returns>The adding the appliance.</returns>
        /// <param name="addApplianceRequest">Add appliance request.</param>
        public async Task<VerifyOrAddApplianceResult> AddAppliance(AddApplianceRequest addApplianceRequest)
        {
            var parms = JsonConvert.SerializeObject(addApplianceRequest);
            return await _client.PostSecureAsync<VerifyOrAddApplianceResult>($"/api/Appliances/AddAppliance", parms, 50000);
        }

        /// <summary>
        /// Checks whether a hub is connected to the cloud.
        /// </summary>
        /// <returns>True if the hub is connected.</returns>
        /// <param name="hubId">Hub identifier.</param>
        public async Task<bool> IsHubConnectedToCloud(string hubId)
        {
            // The hubId is placed in the query string unchanged.
            return await _client.GetSecureAsync<bool>($"/api/Hubs/IsHubConnectedToCloud?HubId={hubId}", 50000, false);
        }

        /// <summary>
        /// Gets the zones for a hub.
        /// </summary>
        /// <returns>The zones for hub.</returns>
        /// <param name="hubId">Hub identifier.</param>
        public async Task<List<Zone>> GetZonesForHub(string hubId)
        {
            // The hubId is put into the query string unchanged, so it must already be a valid URL
            // query value.
            var zones = await _client.GetSecureAsync<List<Zone>>($"/api/Zones/GetZonesAndAppliancesForHubId?HubId={hubId}", 50000, false);
            // ToList takes a separate copy, so zones can be removed from the list below without
            // changing the collection being looped over.
            var hotWaterZones = zones.Where(z => z.ZoneType == ZoneType.WaterHeater.ToString()).ToList();
            foreach (var z in hotWaterZones)
            {
                // Only water heater zones with no appliances are dropped. Other zone types are
                // returned even when they have no appliances. For example, 3 zones where one is a
                // water heater with 0 appliances returns 2 zones. A zone whose Appliances is null
                // would throw here.
                if (z.Appliances.Count < 1)
                {
                    zones.Remove(z);
                }
            }

            return zones;
        }

        /// <summary>
        /// Gets a zone.
        /// </summary>
        /// <param name="hubId">Hub identifier.</param>
        /// <param name="zoneId">Zone identifier.</param>
        /// <returns>The zone.</returns>
        public async Task<Zone> GetZone(string hubId, string zoneId)
        {
            // Sent as a POST with a JSON body, unlike GetZonesForHub, which uses a query string.
            var parms = JsonConvert.SerializeObject(new ZoneParameter
            {
                HubId = hubId,
                ZoneId = zoneId
            });

            var zone = await _client.PostSecureAsync<Zone>($"/api/Zones/GetZone", parms, 50000);
            return zone;
        }

        /// <summary>
        /// Gets the available timezones.
        /// </summary>
        /// <returns>The timezones.</returns>
        public async Task<List<HubTimezone>> GetTimezones()
        {
            return await _client.GetSecureAsync<List<HubTimezone>>($"/api/Hubs/FetchTimezoneDetails", 50000, false);
        }

        /// <summary>
        /// Registers a new hub
        /// </summary>
        /// <returns>The add hub result.</returns>
        /// <param name="addHubRequest">Add hub request.</param>
        public async Task<VerifyOrAddHubResult> RegisterNewHub(AddHubRequest addHubRequest)
        {
            var parms = JsonConvert.SerializeObject(addHubRequest);
            return await _client.PostSecureAsync<VerifyOrAddHubResult>($"/api/Hubs/DCNewHubRegistration", parms, 50000);
        }

        /// <summary>
        /// Removes a user from a shared hub.
        /// </summary>
        /// <returns>true if user was removed.</returns>
        /// <param name="user">The user to remove.</param>
        public async Task<bool> RemoveUserFromHub(HubUser user)
        {
            var parms = JsonConvert.SerializeObject(user);
            return await _client.PostSecureAsync<bool>($"/api/Hubs/RemoveUserFromHub", parms, 50000);
        }

        /// <summary>
        /// Invites the user to multiple hubs.
        /// </summary>
        /// <returns>Task.</returns>
        /// <param name="invite">Invite.</param>
        public async Task InviteUserToMultipleHubs(MultiHubInvitation invite)
        {
            var parms = JsonConvert.SerializeObject(invite);
            // The result is not read, so a failure can only surface as an exception from the
            // client.
            await _client.PostSecureAsyncNoRes($"/api/Hubs/InviteUserToMultipleHubs", parms);
        }

        /// <summary>
        /// Responds to a hub invite.
        /// </summary>
        /// <returns>The response result.</returns>
        /// <param name="invResponse">Whether user accepted or rejected the invite.</param>
        public async Task<int> RespondToHubInvite(HubInvitationResponse invResponse)
        {
            var parms = JsonConvert.SerializeObject(invResponse);
            // The int status the server returns is passed back unchanged. Its meaning is set by
            // the server.
            return await _client.PostSecureAsync<int>($"/api/Hubs/AcceptRejectInvitationToHub", parms, 50000);
        }

        /// <summary>
        /// Gets the last telem date for the hub
        /// </summary>
        /// <returns>The last telem date.</returns>
        /// <param name="hubId">Hub identifier.</param>
        public async Task<DateTime?> GetLastTelemDate(string hubId)
        {
            // Returns a nullable date, so callers must handle null as well as a date.
            return await _client.GetSecureAsync<DateTime?>($"/api/Hubs/GetLastTelemDateForHub?HubId={hubId}", 50000, false);
        }

        /// <summary>
        /// Get General Information from an appliance
        /// </summary>
        /// <returns>The general info for the appliance</returns>
        /// <param name="hubId">Hub id.</param>
        /// <param name="applianceId">The applianceId.</param>
        public async Task<ApplianceInfo> GetApplianceInfo(string hubId, string applianceId)
        {
            var parms = JsonConvert.SerializeObject(new ApplianceInfoRequest
            {
                HubId = hubId,
                ApplianceId = applianceId,
            });
            return await _client.PostSecureAsync<ApplianceInfo>($"/api/RemoteControl/GetApplianceInfo", parms, 50000);
        }

        /// <summary>
        /// Gets in app notifications for user.
        /// </summary>
        /// <returns>The notifications.</returns>
        public async Task<List<Notification>> GetNotifications()
        {
            return await _client.GetSecureAsync<List<Notification>>($"/api/Notification/GetNotifications", 50000, false);
        }

        /// <summary>
        /// Gets the unread notification count.
        /// </summary>
        /// <returns>The unread notification count.</returns>
        public async Task<int> GetUnreadNotificationCount()
        {
            return await _client.GetSecureAsync<int>($"/api/Notification/GetUnreadInAppNotificationCount", 50000, false);
        }

        /// <summary>
        /// Gets the unread notification count from a date.
        /// </summary>
        /// <returns>The unread notification count.</returns>
        public async Task<int> GetUnreadNotificationCountFromDate(DateTime fromUtcDate)
        {
            // The date is sent as a bare JSON date string, not wrapped in an object. Callers
            // should pass a UTC value, as the parameter name states.
            var parms = JsonConvert.SerializeObject(fromUtcDate);
            return await _client.PostSecureAsync<int>($"/api/Notification/GetUnreadInAppNotificationCountFromDate", parms, 50000);
        }

        /// <summary>
        /// Marks the notification read.
        /// </summary>
        /// <returns>The notification read.</returns>
        /// <param name="notificationId">Identifier.</param>
        public async Task MarkNotificationRead(string notificationId)
        {
            // The id is serialized as a bare JSON string, so the body is the quoted id rather than
            // an object.
            var parms = JsonConvert.SerializeObject(notificationId);
            await _client.PostSecureAsyncNoRes($"/api/Notification/MarkNotificationAsRead", parms);
        }

        /// <summary>
        /// Deletes a notification
        /// </summary>
        /// <returns>The notification.</returns>
        /// <param name="notificationId">Identifier.</param>
        public async Task DeleteNotification(string notificationId)
        {
            var parms = JsonConvert.SerializeObject(notificationId);
            await _client.PostSecureAsyncNoRes($"/api/Notification/DeleteInAppNotification", parms);
        }

        /// <summary>
        /// Deletes multiple notifications
        /// </summary>
        /// <returns>The multiple notifications.</returns>
        /// <param name="notificationsIds">Notifications identifiers.</param>
        public async Task DeleteMultipleNotifications(List<string> notificationsIds)
        {
            var parms = JsonConvert.SerializeObject(notificationsIds);
            await _client.PostSecureAsyncNoRes($"/api/Notification/DeleteInAppNotifications", parms);
        }

        /// <summary>
        /// Registers for notifications and gets registration identifier.
        /// </summary>
        /// <returns>The for notifications and get registration identifier.</returns>
        /// <param name="registrationId">Registration identifier.</param>
        /// <param name="pnsHandle">Pns handle.</param>
        public async Task<string> RegisterForNotificationsAndGetRegistrationId(string registrationId, string pnsHandle)
        {
            var parms = JsonConvert.SerializeObject(new RegisterNotificationRequest
            {
                RegistrationId = registrationId,
                PnsHandle = pnsHandle
            });
            // Sends the existing registration id together with the push handle, and returns the
            // registration id the server gives back.
            return await _client.PostSecureAsync<string>($"/api/Notification/RegisterForNotificationsAndGetRegistrationId", parms, 50000);
        }

        /// <summary>
        /// Unregisters from the notifications hub by registration identifier.
        /// 
        /// This is used as a guest
        /// </summary>
        /// <returns>Task.</returns>
        /// <param name="pnsHandle">Pns handle.</param>
        public async Task UnregisterFromNotificationsByRegistrationId(string pnsHandle)
        {
            var parms = JsonConvert.SerializeObject(pnsHandle);
            // Goes through the guest client, so the request is made in guest mode, as the summary
            // states. The response is read as an HttpResponseMessage and is not returned to the
            // caller.
            await _guestClient.PostSecureAsync<HttpResponseMessage>($"/api/Notification/UnregisterFromNotificationsByRegistrationId", parms);
        }

        /// <summary>
        /// Creates a new zone.
        /// </summary>
        /// <returns>The created zone.</returns>
        /// <param name="zoneToAdd">the zone to add (not zone id as not yet created).</param>
        public async Task<Zone> CreateZone(AddZoneRequest zoneToAdd)
        {
            var parms = JsonConvert.SerializeObject(zoneToAdd);
            return await _client.PostSecureAsync<Zone>($"/api/Zones/CreateNewZone", parms, 50000);
        }

        /// <summary>
        /// Removes a hub from a users list of hubs
        /// </summary>
        /// <returns>The hub.</returns>
        /// <param name="hubToRemove">hub to remove.</param>
        public async Task<int> RemoveHub(HubParameter hubToRemove)
        {
            var parms = JsonConvert.SerializeObject(hubToRemove);
            // The int result from the server is returned unchanged.
            return await _client.PostSecureAsync<int>($"/api/Hubs/RemoveHubMapping", parms, 50000);
        }

        /// <summary>
        /// Renames a hub.
        /// </summary>
        /// <returns>True if successful</returns>
        /// <param name="renameHubRequest">Rename hub request.</param>
        public async Task<bool> RenameHub(RenameHubRequest renameHubRequest)
        {
            var parms = JsonConvert.SerializeObject(renameHubRequest);
            return await _client.PostSecureAsync<bool>($"/api/Hubs/RenameHub", parms, 50000);
        }

        /// <summary>
        /// Updates the zone for appliances.
        /// </summary>
        /// <returns>The zone for appliances.</returns>
        /// <param name="updateRequest">Update request.</param>
        public async Task UpdateZoneForAppliances(UpdateZoneForAppliancesRequest updateRequest)
        {
            var parms = JsonConvert.SerializeObject(updateRequest);
            await _client.PostSecureAsyncNoRes($"/api/Zones/UpdateZoneForAppliances", parms);
        }

        /// <summary>
        /// Deletes a zone.
        /// </summary>
        /// <returns>The zone.</returns>
        /// <param name="zone">Zone.</param>
        public async Task DeleteZone(ZoneParameter zone)
        {
            var parms = JsonConvert.SerializeObject(zone);
            await _client.PostSecureAsyncNoRes($"/api/Zones/DeleteZone", parms);
        }

        /// <summary>
        /// Updates the zone.
        /// </summary>
        /// <returns>The zone.</returns>
        /// <param name="zone">Zone.</param>
        public async Task UpdateZone(AddUpdateZoneRequest zone)
        {
            var parms = JsonConvert.SerializeObject(zone);
            await _client.PostSecureAsyncNoRes($"/api/Zones/UpdateZone", parms);
        }

        /// <summary>
        /// Deletes an appliance.
        /// </summary>
        /// <returns>The appliance.</returns>
        /// <param name="applianceParameter">Appliance parameter.</param>
        public async Task DeleteAppliance(ApplianceParameter applianceParameter)
        {
            var parms = JsonConvert.SerializeObject(applianceParameter);
            await _client.PostSecureAsyncNoRes($"/api/Appliances/DeleteAppliance", parms);
        }

        /// <summary>
        /// Updates the appliance.
        /// </summary>
        /// <returns>The appliance.</returns>
        /// <param name="appliance">Appliance to update.</param>
        public async Task UpdateAppliance(ApplianceParameter appliance)
        {

            var parms = JsonConvert.SerializeObject(appliance);
            await _client.PostSecureAsyncNoRes($"/api/Appliances/UpdateAppliance", parms);
        }

        /// <summary>
        /// Gets the test result summary for a hub.
        /// </summary>
        /// <returns>The test result summary.</returns>
        /// <param name="hubId">Hub identifier.</param>
        /// <param name="applianceIds">Appliance identifiers.</param>
        public async Task<List<ServiceTestResult>> GetServiceTestSummary(string hubId, List<string> applianceIds)
        {
            var parms = JsonConvert.SerializeObject(new HubApplianceRequest
            {
                HubId = hubId,
                ApplianceIds = applianceIds,
            });
            return await _client.PostSecureAsync<List<ServiceTestResult>>($"/api/RemoteControl/GetServiceTestSummary", parms, 50000);
        }

        /// <summary>
        /// Gets the appliance overview.
        /// </summary>
        /// <returns>The appliance overview.</returns>
        /// <param name="hubId">Hub identifier.</param>
        /// <param name="applianceIds">Appliance identifiers.</param>
        public async Task<List<ApplianceOverview>> GetApplianceOverview(string hubId, List<string> applianceIds)
        {
            var parms = JsonConvert.SerializeObject(new HubApplianceRequest
            {
                HubId = hubId,
                ApplianceIds = applianceIds,
            });
            return await _client.PostSecureAsync<List<ApplianceOverview>>($"/api/RemoteControl/GetApplianceOverview", parms, 50000);
        }

        /// <summary>
        /// Sets the mode for appliances
        /// </summary>
        /// <returns>True if successful.</returns>
        /// <param name="setApplianceModeRequest">Set appliance mode request.</param>
        public async Task<bool> SetModeForAppliances(SetApplianceModeRequest setApplianceModeRequest)
        {
            var parms = JsonConvert.SerializeObject(setApplianceModeRequest);
            return await _client.PostSecureAsync<bool>($"/api/RemoteControl/SetApplianceMode", parms, 50000);
        }

        /// <summary>
        /// Sets the mode for hw appliances.
        /// </summary>
        /// <returns>True if successful.</returns>
        /// <param name="setApplianceModeRequest">Set appliance mode request.</param>
        public async Task<bool> SetModeForHWAppliances(SetApplianceModeRequest setApplianceModeRequest)
        {
            var parms = JsonConvert.SerializeObject(setApplianceModeRequest);
            // Hot water appliances use their own endpoint, separate from SetModeForAppliances,
            // even though the request type is the same.
            return await _client.PostSecureAsync<bool>($"/api/RemoteControl/SetApplianceModeHwc", parms, 50000);
        }


        /// <summary>
        /// Sets the mode for heat pump hw appliances.
        /// </summary>
        /// <returns>True if successful.</returns>
        /// <param name="setApplianceModeRequest">Set appliance mode request.</param>
        public async Task<bool> SetModeForHeatPumpHWAppliances(SetApplianceModeRequest setApplianceModeRequest)
        {
            var parms = JsonConvert.SerializeObject(setApplianceModeRequest);
            // Heat pump hot water appliances have a third endpoint with the same request type.
            return await _client.PostSecureAsync<bool>($"/api/RemoteControl/SetApplianceModeHeatPumpHwc", parms, 50000);
        }

        /// <summary>
        /// Sets the boost temperature for hw appliances.
        /// </summary>
        /// <returns>True if successful.</returns>
        /// <param name="setApplianceModeRequest">Set appliance mode request.</param>
        public async Task<bool> SetHWBoostTemperature(SetApplianceModeRequest setApplianceModeRequest)
        {
            var parms = JsonConvert.SerializeObject(setApplianceModeRequest);
            return await _client.PostSecureAsync<bool>($"/api/RemoteControl/SetBoostTemperatureHwc", parms, 50000);
        }


        /// <summary>
        /// Sets the normal temperature for hw appliances.
        /// </summary>
        /// <returns>True if successful.</returns>
        /// <param name="setApplianceModeRequest">Set appliance mode request.</param>
        public async Task<bool> SetHWNormalTemperature(SetApplianceModeRequest setApplianceModeRequest)
        {
            var parms = JsonConvert.SerializeObject(setApplianceModeRequest);
            return await _client.PostSecureAsync<bool>($"/api/RemoteControl/SetNormalTemperatureHwc", parms, 50000);
        }

        /// <summary>
        /// Sets the hw hygiene settings.
        /// </summary>
        /// <returns>True if successful.</returns>
        /// <param name="setApplianceModeRequest">Set appliance mode request.</param>
        public async Task<bool> SetHWHygieneSettings(SetApplianceModeRequest setApplianceModeRequest)
        {
            var parms = JsonConvert.SerializeObject(setApplianceModeRequest);
            return await _client.PostSecureAsync<bool>($"/api/RemoteControl/SetHygieneSettingsHwc", parms, 50000);
        }

        /// <summary>
        /// Sets the hp hwc hygiene settings.
        /// </summary>
        /// <returns>True if successful.</returns>
        /// <param name="setApplianceModeRequest">Set appliance mode request.</param>
        public async Task<bool> SetHeatPumpHWCHygieneSettings(SetApplianceModeRequest setApplianceModeRequest)
        {
            var parms = JsonConvert.SerializeObject(setApplianceModeRequest);
            return await _client.PostSecureAsync<bool>($"/api/RemoteControl/SetHygieneSettingsHeatPumpHwc", parms, 50000);
        }

        /// <summary>
        /// Sets the setpoint temperature for appliances
        /// </summary>
        /// <returns>True if successful.</returns>
        /// <param name="setApplianceSetpointTemperatureRequest">Set Setpoint Temp request.</param>
        public async Task<bool> ApiSetApplianceSetpointTemperature(SetApplianceSetpointTemperatureRequest setApplianceSetpointTemperatureRequest)
        {
            var parms = JsonConvert.SerializeObject(setApplianceSetpointTemperatureRequest);
            return await _client.PostSecureAsync<bool>($"/api/RemoteControl/SetApplianceSetpointTemperature", parms, 50000);
        }

        /// <summary>
        /// Gets the timer mode details for an appliance.
        /// </summary>
        /// <returns>The ApplianceTimerModeDetails object.</returns>
        /// <param name="getTimerModeDetailsRequest">Get timer mode details request.</param>
        public async Task<ApplianceTimerModeDetails> ApiGetTimerModeDetailsForAppliance(GetTimerModeDetailsRequest getTimerModeDetailsRequest)
        {
            var parms = JsonConvert.SerializeObject(getTimerModeDetailsRequest);
            var result = await _client.PostSecureAsync<ApplianceTimerModeDetails>($"/api/RemoteControl/GetTimerModeDetailsForAppliance", parms, 50000);
            return result;
        }

        /// <summary>
        /// Gets the timer mode details for a heat pump hwc appliance.
        /// </summary>
        /// <returns>The HeatPumpHwcTimerModeDetails object.</returns>
        /// <param name="getTimerModeDetailsRequest">Get timer mode details request.</param>
        public async Task<HeatPumpHwcTimerModeDetails> ApiGetTimerModeDetailsForHeatPumpHwcAppliance(GetHeatPumpHwcTimerModeDetailsRequest getTimerModeDetailsRequest)
        {
            var parms = JsonConvert.SerializeObject(getTimerModeDetailsRequest);
            // Note that the endpoint name begins with "Api", unlike the other RemoteControl
            // routes.
            var result = await _client.PostSecureAsync<HeatPumpHwcTimerModeDetails>($"/api/RemoteControl/ApiGetTimerModeDetailsForHeatPumpHwcAppliance", parms, 50000);
            return result;
        }

        /// <summary>
        /// Sets the open Window Detection for an appliance.
        /// </summary>
        /// <returns>Task.</returns>
        /// <param name="setApplianceRequest">Set appliance request.</param>
        public async Task ApiSetOpenWindowDetection(SetApplianceRequest setApplianceRequest)
        {
            var parms = JsonConvert.SerializeObject(setApplianceRequest);
            await _client.PostSecureAsyncNoRes($"/api/RemoteControl/SetOpenWindowDetection", parms);
        }

        /// <summary>
        /// Sets the eco start.
        /// </summary>
        /// <returns>The eco start.</returns>
        /// <param name="setApplianceRequest">Set appliance request.</param>
        public async Task ApiSetEcoStart(SetApplianceRequest setApplianceRequest)
        {
            var parms = JsonConvert.SerializeObject(setApplianceRequest);
            await _client.PostSecureAsyncNoRes($"/api/RemoteControl/SetEcoStart", parms);
        }

        /// <summary>
        /// Sets the setback temperature.
        /// </summary>
        /// <returns>The set back temperature.</returns>
        /// <param name="setApplianceSetbackTemperatureRequest">Set appliance setback temperature request.</param>
        public async Task ApiSetSetbackTemperature(SetApplianceSetbackTemperatureRequest setApplianceSetbackTemperatureRequest)
        {
            var parms = JsonConvert.SerializeObject(setApplianceSetbackTemperatureRequest);
            await _client.PostSecureAsyncNoRes($"/api/RemoteControl/SetSetbackTemperature", parms);
        }

        /// <summary>
        /// Updates the schedule periods.
        /// </summary>
        /// <returns>The schedule periods.</returns>
        /// <param name="applianceTimerModeRequest">Appliance timer mode request.</param>
        public async Task ApiUpdateSchedulePeriods(ApplianceTimerModeRequest applianceTimerModeRequest)
        {
            var parms = JsonConvert.SerializeObject(applianceTimerModeRequest);
            // Posts the schedule periods to the SetTimerMode endpoint. No result is read.
            await _client.PostSecureAsyncNoRes($"/api/RemoteControl/SetTimerMode", parms);
        }

        /// <summary>
        /// Copies the schedule to more appliances.
        /// </summary>
        /// <returns>The copy schedule to appliances.</returns>
        /// <param name="scheduleToAppliancesRequest">Schedule to appliances request.</param>
        public async Task<CopyScheduleToAppliancesResponse> ApiCopyScheduleToAppliances(CopyScheduleToAppliancesRequest scheduleToAppliancesRequest)
        {
            var parms = JsonConvert.SerializeObject(scheduleToAppliancesRequest);
            return await _client.PostSecureAsync<CopyScheduleToAppliancesResponse>($"/api/RemoteControl/CopyScheduleToAppliances", parms, 50000);
        }

        /// <summary>
        /// Updates the heat pump hwc schedule periods.
        /// </summary>
        /// <returns>The heat pump hwc schedule periods.</returns>
        /// <param name="heatPumpHwcTimerModeRequest">Heat pump hwc timer mode request.</param>
        public async Task ApiUpdateHeatPumpHwcSchedulePeriods(HeatPumpHwcTimerModeRequest heatPumpHwcTimerModeRequest)
        {
            var parms = JsonConvert.SerializeObject(heatPumpHwcTimerModeRequest);
            // The heat pump hot water schedule goes to its own endpoint. No result is read.
            await _client.PostSecureAsyncNoRes($"/api/RemoteControl/UpdateHeatPumpHwcSchedulePeriods", parms);
        }

        /// <summary>
        /// Deletes a user account.
        /// </summary>
        /// <returns>The account.</returns>
        public async Task<int> DeleteAccount()
        {
            // The body is an empty JSON string. The endpoint takes no fields, and the account is
            // identified by the secure client.
            var parms = JsonConvert.SerializeObject(string.Empty);
            return await _client.PostSecureAsync<int>($"/api/Identity/DeleteUser", parms, 50000);
        }

        /// <summary>
        /// Accepts the terms and conditions.
        /// </summary>
        /// <returns>The terms and conditions.</returns>
        public async Task AcceptTermsAndConditions()
        {
            // Same empty JSON string body as DeleteAccount. The user is identified by the secure
            // client.
            var parms = JsonConvert.SerializeObject(string.Empty);
            await _client.PostSecureAsyncNoRes($"/api/Identity/AcceptTermsAndConditions", parms);
        }

        /// <summary>
        /// Adds the or update mobile app record.
        /// </summary>
        /// <returns>The or update mobile app record.</returns>
        public async Task AddOrUpdateMobileAppUserRecord()
        {
            // Same empty JSON string body. The record is identified by the authenticated user.
            var parms = JsonConvert.SerializeObject(string.Empty);
            await _client.PostSecureAsyncNoRes($"/api/Identity/AddOrUpdateMobileAppUserRecord", parms);
        }

        /// <summary>
        /// Transfers ownership of hubs to another user.
        /// </summary>
        /// <returns>An int indicating Success, User Not Registered or Not Activated.</returns>
        /// <param name="transferRequest">Transfer request.</param>
        public async Task<int> TransferOwnership(TransferOwnershipRequest transferRequest)
        {
            var parms = JsonConvert.SerializeObject(transferRequest);
            // The int result distinguishes success, user not registered and not activated, as the
            // summary says.
            return await _client.PostSecureAsync<int>($"/api/Hubs/TransferOwnership", parms, 50000);
        }

        /// <summary>
        /// Enables service mode.
        /// </summary>
        /// <returns>The service mode status.</returns>
        /// <param name="hub">Hub.</param>
        public async Task<HubServiceMode> EnableServiceMode(HubParameter hub)
        {
            var parms = JsonConvert.SerializeObject(hub);
            // Enabling returns the full service mode status, while disabling returns only a bool.
            return await _client.PostSecureAsync<HubServiceMode>($"/api/Hubs/EnableServiceModeForHub", parms, 50000);
        }

        /// <summary>
        /// Disables service mode.
        /// </summary>
        /// <returns>True if successful.</returns>
        /// <param name="hub">Hub.</param>
        public async Task<bool> DisableServiceMode(HubParameter hub)
        {
            var parms = JsonConvert.SerializeObject(hub);
            return await _client.PostSecureAsync<bool>($"/api/Hubs/DisableServiceModeForHub", parms, 50000);
        }

        /// <summary>
        /// Gets the status of service mode.
        /// </summary>
        /// <returns>The service mode status.</returns>
        /// <param name="hub">Hub.</param>
        public async Task<HubServiceMode> GetServiceModeStatus(HubParameter hub)
        {
            var parms = JsonConvert.SerializeObject(hub);
            return await _client.PostSecureAsync<HubServiceMode>($"/api/Hubs/GetServiceModeStatusForHub", parms, 50000);
        }

        /// <summary>
        /// Releases a hub (by hub id)
        /// </summary>
        /// <returns>Task</returns>
        /// <param name="hubId">Hub identifier.</param>
        public async Task ReleaseHub(string hubId)
        {
            // The hub id is sent as a bare JSON string, not as a HubParameter.
            var parms = JsonConvert.SerializeObject(hubId);
            await _client.PostSecureAsyncNoRes($"/api/Hubs/ReleaseHub", parms);
        }

        /// <summary>
        /// Gets the energy usage report for hub.
        /// </summary>
        /// <returns>The energy usage report.</returns>
        /// <param name="request">Request.</param>
        public async Task<EnergyUsageReport> GetEnergyUsageReport(EnergyUsageReportRequest request)
        {
            var parms = JsonConvert.SerializeObject(request);
            return await _client.PostSecureAsync<EnergyUsageReport>($"/api/Reports/GetEnergyUsageReportData", parms, 50000);
        }

        /// <summary>
        /// Gets the tsi energy usage report for hub.
        /// </summary>
        /// <returns>The tsi energy usage report for hub.</returns>
        /// <param name="request">Request.</param>
        public async Task<TsiEnergyUsageReport> GetTsiEnergyUsageReport(TsiEnergyUsageReportRequestForHub request)
        {
            var parms = JsonConvert.SerializeObject(request);
            // This report uses a longer timeout value (120000) than the 50000 used by the other
            // secure calls, allowing more time for hub-wide time series data.
            return await _client.PostSecureAsync<TsiEnergyUsageReport>($"/api/Reports/GetTsiEnergyReportDataForHub", parms, 120000);
        }

        #region Heating Profiles

        /// <summary>
        /// Gets the profiles for the user.
        /// </summary>
        /// <returns>The profiles.</returns>
        public async Task<List<UserHeatingProfile>> GetProfiles()
        {
            return await _client.GetSecureAsync<List<UserHeatingProfile>>($"/api/UserHeatingProfile/GetProfiles", 50000, false);
        }

        /// <summary>
        /// Renames the profile.
        /// </summary>
        /// <returns>true if successful, else false.</returns>
        /// <param name="renameProfileRequest">Rename Profile Request object.</param>
        public async Task<bool> RenameProfile(RenameProfileRequest renameProfileRequest)
        {
            var parms = JsonConvert.SerializeObject(renameProfileRequest);
            return await _client.PostSecureAsync<bool>($"/api/UserHeatingProfile/RenameProfile", parms, 50000);
        }

        /// <summary>
        /// Deletes the profile.
        /// </summary>
        /// <returns>The profile.</returns>
        /// <param name="profileId">Profile identifier.</param>
        public async Task DeleteProfile(Guid profileId)
        {
            // The Guid is serialized as a quoted JSON string.
            var parms = JsonConvert.SerializeObject(profileId);
            await _client.PostSecureAsyncNoRes($"/api/UserHeatingProfile/DeleteProfile", parms);
        }

        /// <summary>
        /// Applies the profile to timer periods for appliances
        /// </summary>
        /// <returns>The profile to timer.</returns>
        /// <param name="request">Request.</param>
        public async Task<ApplyProfileToTimerResult> ApplyProfileToTimer(ApplyProfileToTimerRequest request)
        {
            var parms = JsonConvert.SerializeObject(request);
            return await _client.PostSecureAsync<ApplyProfileToTimerResult>($"/api/UserHeatingProfile/ApplyProfileToTimer", parms, 50000);
        }

        /// <summary>
        /// Adds a profile and periods using an AddEditProfileRequest object.
        /// </summary>
        /// <returns>The new profile's id.</returns>
        /// <param name="userHeatingProfileEditProfileRequest">Request to add a profile and periods.</param>
        public async Task<Guid> AddOrUpdateProfilePeriodsWithAddEditProfileRequest(AddEditProfileRequest userHeatingProfileEditProfileRequest)
        {
            var parms = JsonConvert.SerializeObject(userHeatingProfileEditProfileRequest);
            // Returns the profile id from the server for both add and update.
            return await _client.PostSecureAsync<Guid>($"/api/UserHeatingProfile/AddOrUpdateProfilePeriodsWithAddEditProfileRequest", parms, 50000);
        }

        #endregion

        #region Profile

        /// <summary>
        /// Edits the user profile.
        /// </summary>
        /// <returns>The edit profile.</returns>
        /// <param name="request">Request.</param>
        public async Task EditProfile(EditProfileRequest request)
        {
            var parms = JsonConvert.SerializeObject(request);
            await _client.PostSecureAsyncNoRes($"/api/Identity/EditProfile", parms);
        }

        /// <summary>
        /// Gets the minimum app version from database.
        /// </summary>
        /// <returns>The minimum app version.</returns>
        public async Task<string> GetMinimumAppVersionByMobileAppName()
        {
            // Uses the guest client with a shorter timeout value (15000), so the minimum version
            // check goes through the guest client rather than the signed-in one.
            return await _guestClient.GetSecureAsync<string>($"/api/Identity/GetMinimumAppVersionByMobileAppName", 15000, false);
        }

        /// <summary>
        /// Gets a List of Partners
        /// </summary>
        /// <returns>The Partners</returns>
        public async Task<List<Partner>> GetPartners()
        {
            return await _client.GetSecureAsync<List<Partner>>("/api/Identity/GetPartners", 50000, false);
        }

        /// <summary>
        /// Updates the marketing preferences for a user.
        /// </summary>
        /// <returns>The marketing preferences.</returns>
        /// <param name="request">Request.</param>
        public async Task UpdateMarketingPreferences(UpdateMarketingPreferencesRequest request)
        {
            var parms = JsonConvert.SerializeObject(request);
            await _client.PostSecureAsyncNoRes($"/api/Identity/UpdateMarketingPreferences", parms);
        }

        /// <summary>
        /// Updates the user preferences.
        /// </summary>
        /// <returns>The user preferences.</returns>
        /// <param name="request">Request.</param>
        public async Task UpdateUserPreferences(UpdateUserPreferencesRequest request)
        {
            var parms = JsonConvert.SerializeObject(request);
            await _client.PostSecureAsyncNoRes($"/api/Identity/UpdateUserPreferences", parms);
        }

        /// <summary>
        /// Gets the user details.
        /// </summary>
        /// <returns>The user details.</returns>
        public async Task<User> GetUserDetails()
        {
            return await _client.GetSecureAsync<User>($"/api/Identity/GetUserContext", 50000, false);
        }

        /// <summary>
        /// Updates the phone number.
        /// </summary>
        /// <returns>The phone number.</returns>
        /// <param name="phoneNumber">Phone number.</param>
        public async Task<UserContext> UpdatePhoneNumber(string phoneNumber)
        {
            var parms = JsonConvert.SerializeObject(phoneNumber);
            // Returns the updated user context, so callers can refresh their local copy from the
            // response.
            return await _client.PostSecureAsync<UserContext>($"/api/Identity/UpdatePhoneNumber", parms, 50000);
        }

        /// <summary>
        /// Gets Feature Toggles
        /// </summary>
        /// <returns>A list of feature toggles</returns>
        public async Task<List<FeatureToggleGroup>> GetFeatureToggles()
        {
            return await _client.GetSecureAsync<List<FeatureToggleGroup>>($"/api/FeatureToggles/GetFeatureToggles", 50000, false);
        }

        #endregion


    }
}
