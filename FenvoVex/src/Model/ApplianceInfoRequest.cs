/*
 * Names a hub and a single appliance for requesting that appliance's details.
 */
namespace FenvoVex.Model
{
    public class ApplianceInfoRequest
    {
        public string HubId { get; set; }
        public string ApplianceId { get; set; }
    }
}
