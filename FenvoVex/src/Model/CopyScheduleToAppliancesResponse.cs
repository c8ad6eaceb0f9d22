/*
 * Result code of copying a schedule to appliances, with the resulting appliance timer mode
 * details.
 */
using FenvoVex.Common.Constants;

namespace FenvoVex.Model
{
    public class CopyScheduleToAppliancesResponse
    {
        public ApplianceTimerModeDetails ApplianceTimerModeDetails { get; set; }  
        public ECopyScheduleResultCode ResultCode { get; set; }
    }
}
