/*
 * Request setting a setback status and a temperature, held as a byte, on the targeted appliances.
 */
using FenvoVex.Common.Constants;

namespace FenvoVex.Model
{
    public class SetApplianceSetbackTemperatureRequest : HubApplianceRequest
    {
        public EStatus Status { get; set; }
        public byte Temperature { get; set; }
    }
}
