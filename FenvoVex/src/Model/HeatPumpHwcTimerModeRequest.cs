/*
 * Request that applies one set of HeatPumpHwc timer settings to the targeted hub appliances.
 */
namespace FenvoVex.Model
{
    public class HeatPumpHwcTimerModeRequest : HubApplianceRequest
    {
        public HeatPumpHwcTimerModeDetails TimerModeSettings { get; set; }
    }
}
