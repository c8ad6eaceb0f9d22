/*
 * Base for requests that address one hub and any number of appliance ids.
 */
using System.Collections.Generic;

namespace FenvoVex.Model
{
    public class HubApplianceRequest
    {
        public string HubId { get; set; }

        public IEnumerable<string> ApplianceIds { get; set; }
    }
}
