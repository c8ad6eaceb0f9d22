/*
 * Groups the hub and appliance IDs, a security code and an UpdateApplianceRequest into one plain
 * data holder.
 */
using FenvoVex.Common.Constants;

namespace FenvoVex.Model
{
    public class ApplianceParameter
    {
        public string ApplianceId { get; set; }

        public string HubId { get; set; }

        public string SecurityCode { get; set; }

        public UpdateApplianceRequest ApplianceDetails { get; set; }
    }
}
