/*
 * Request naming a source appliance and a timer mode, to be applied to the targeted appliances.
 */
using FenvoVex.Common.Constants;

namespace FenvoVex.Model
{
    public class CopyScheduleToAppliancesRequest : HubApplianceRequest
    {

        public string FromApplianceId { get; set; }

        public EStatusTwo TimerMode { get; set; }
    }
}
