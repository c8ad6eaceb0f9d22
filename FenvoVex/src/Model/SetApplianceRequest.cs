/*
 * Request carrying a single enable flag for the targeted hub appliances.
 */
namespace FenvoVex.Model
{
    public class SetApplianceRequest : HubApplianceRequest
    {
        public bool Enable { get; set; }
    }
}
