namespace FenvoVex.Common.Constants
{
	public class CacheKeys
	{
        public const string CurrentUser = "CurrentUser";
        public const string Hubs = "Hubs";
        public const string HubsInServiceMode = "HubsInServiceMode";
        /// <summary>
        /// Keys with {0} are per-entity templates; formatting them with different IDs keeps each
        /// hub's or appliance's data in its own cache entry.
        /// </summary>
        public const string ZonesInHub = "Zones{0}"; //Append HubID to the end of the cache key
        public const string EnergyUsageReport = "EnergyUsageReport{0}"; //Append HubID to the end of the cache key
        public const string ApplianceSchedules = "ApplianceSchedules{0}"; //Append ApplianceID to the end of the cache key
        public const string HPHWCSchedule = "HPHWCSchedule{0}"; //Append ApplianceID to the end of the cache key
        public const string ApplianceTelemetryInHub = "ApplianceTelemetry{0}"; //Append HubID to the end of the cache key
        public const string TemperatureUnit = "TemperatureUnit";
        public const string AddHubRequest = "AddHubRequest";
        public const string AddApplianceRequest = "AddApplianceRequest";
        public const string Timezones = "Timezones";
        public const string WifiNetworks = "WifiNetworks";
        public const string HubUsers = "HubUsers";
        public const string Notifications = "Notifications";
        public const string HasUnreadNotifications = "HasUnreadNotifications";
        public const string Profiles = "Profiles";
        public const string Partners = "Partners";
        public const string ApplianceInfo = "ApplianceInfo";
        public const string UserCountry = "UserCountry";
        public const string TsiEnergyUsageCacheEntity = "TsiEnergyUsageCacheEntity{0}"; //Append HubID to the end of the cache key
        public const string FeatureToggles = "FeatureToggles";

        /// <summary>
        /// Help-card keys are per hub, zone or appliance, so dismissing the cards for one ID does
        /// not affect any other.
        /// </summary>
        public const string SHOW_HELP_CARDS_HUB_KEY = "ShowSiteInfoCards{0}"; //Append HubID to the end of the cache key
        public const string SHOW_HELP_CARDS_ZONE_KEY = "ShowZoneInfoCards{0}"; //Append ZoneID to the end of the cache key
        public const string SHOW_HELP_CARDS_APPLIANCE_KEY = "ShowApplianceInfoCards{0}"; //Append ApplianceID to the end of the cache key
        public const string SHOW_ENVIRONMENT_OVERLAY = "ShowEnvironmentOverlay";
        public const string SHOW_CONNECTION_STATE_BY_TELEM = "ShowConnectionStateByTelem";
        /// <summary>
        /// The "1" before {0} is part of the fixed key text, so changing it gives a new key and
        /// earlier viewed or not-viewed state is no longer read.
        /// </summary>
        public const string SHOW_PRODUCTS_AND_SERVICES_ANNOUNCMENT = "ShowProductsAndServicesAnnouncment1{0}"; // This is to identify which version of the announcement they have either viewed or not
        public const string FIRST_USED_APP_WITH_PARTNERS = "FirstUsedAppWithPartners{0}"; // Used when the user is on the partner flow. the value is set to the data time when the user opens the app for the first time

        public const string REPORTSWIFIONLY = "ReportsWifiOnly"; // If the Hub hasn't updated and doesn't support the Cloud Services, then the user will get a message to let them know that the reports are WIFI only
        /// <summary>
        /// The stored key text has the spelling "Missage"; correcting it would orphan values
        /// already saved under the old key.
        /// </summary>
        public const string SHOWWIFIMESSAGE = "showWifiMissage"; // is used to determine if the user has seen the message or not

        /// <summary>
        /// The member name and the stored key text differ; the key text is what persists in the
        /// cache.
        /// </summary>
        public const string AzureRegistrationId = "AzureNotificationToken";
        public const string PnsHandle = "pnsHandle";
        public const string UnreadNotifications = "UnreadNotifications";
        public const string NotificationsLastOpened = "NotificationsLastOpened";
        /// <summary>
        /// Per-hub timestamp; formatting with HubId keeps each hub's report freshness separate.
        /// </summary>
        public const string ReportsCacheLastUpdated = "ReportsCacheLastUpdated{0}"; // Time that the cache for the report was last updated
        public const string ClearReportingCache = "ClearReportingCache"; // Set when the user connects to a new hub or the app is updated in case the new version have newer features that can effect the charts.
    }
}
