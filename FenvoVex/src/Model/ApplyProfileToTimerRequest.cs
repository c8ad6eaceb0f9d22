/*
 * Request data naming a hub, the appliances on it, a timer mode and the profile to apply to them.
 */
using System;
using System.Collections.Generic;
using FenvoVex.Common.Constants;

namespace FenvoVex.Model
{
    public class ApplyProfileToTimerRequest
    {
        public string HubId { get; set; }
        public IEnumerable<string> ListOfApplianceIds { get; set; }
        public EStatusTwo TimerMode { get; set; }
        public Guid ProfileId { get; set; }
    }
}
