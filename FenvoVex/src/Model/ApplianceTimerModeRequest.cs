/*
 * Request that applies one set of timer mode details to the targeted hub appliances.
 */
using FenvoVex.Common.Constants;

namespace FenvoVex.Model
{
    public class ApplianceTimerModeRequest: HubApplianceRequest
    {
        public ApplianceTimerModeDetails TimerModeSettings { get; set; }
    }
}
