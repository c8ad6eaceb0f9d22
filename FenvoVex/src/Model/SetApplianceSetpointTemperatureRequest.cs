/*
 * Request setting one setpoint temperature on the targeted appliances, held as a byte (0 to 255).
 */
namespace FenvoVex.Model
{
    public class SetApplianceSetpointTemperatureRequest: HubApplianceRequest
    {
        public byte Temperature { get; set; }
    }
}
