/*
 * Names a hub and a single appliance for fetching HeatPumpHwc timer details.
 */
namespace FenvoVex.Model
{
    public class GetHeatPumpHwcTimerModeDetailsRequest
    {
        public string HubId { get; set; }
        public string ApplianceId { get; set; }
    }
}
