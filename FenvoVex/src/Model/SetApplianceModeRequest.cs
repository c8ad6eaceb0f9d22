/*
 * Request that applies one set of mode settings to every targeted hub appliance.
 */
namespace FenvoVex.Model
{
    public class SetApplianceModeRequest : HubApplianceRequest
    {
        public ApplianceModeSettings Settings { get; set; }
    }
}
