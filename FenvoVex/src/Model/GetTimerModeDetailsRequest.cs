using FenvoVex.Common.Constants;

namespace FenvoVex.Model
{
    /// <summary>
    /// Not derived from HubApplianceRequest, because it queries a single appliance.
    /// </summary>
    public class GetTimerModeDetailsRequest
    {
        public string HubId { get; set; }
        public string ApplianceId { get; set; }

        /// <summary>
        /// The mode to return details for
        /// </summary>
        public EStatusTwo TimerMode { get; set; }

    }
}
