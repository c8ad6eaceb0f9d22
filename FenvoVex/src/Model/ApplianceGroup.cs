/*
 * Groups a zone's appliances as a list and carries the zone's labels plus two display flags, all
 * fixed when the group is constructed.
 */
using System.Collections.Generic;

namespace FenvoVex.Model
{
    public class ApplianceGroup : List<Appliance>
    {
        /// <summary>
        /// A null appliances argument yields an empty group. The List base copies the given items,
        /// so later changes to the caller's list don't show up here.
        /// </summary>
        public ApplianceGroup(string zoneId, string zoneName, string zoneIcon, string zoneColour, string zoneType, List<Appliance> appliances) :
            base(appliances ?? new List<Appliance>())
        {
            ZoneId = zoneId;
            ZoneName = zoneName;
            ZoneIcon = zoneIcon;
            ZoneColour = zoneColour;
            ZoneType = zoneType;
            // True only when zoneType equals the WaterHeater constant's integer value written as a
            // decimal string.
            ShowRightArrow = zoneType == ((int)Common.Constants.ApplianceType.WaterHeater).ToString();
            // This reflects the list passed in at construction; items added to the group later do
            // not change it.
            HasNoItems = appliances==null || appliances.Count == 0;
        }

        public string ZoneId { get; private set; }
        public string ZoneName { get; private set; }
        public string ZoneIcon { get; private set; }
        public string ZoneColour { get; private set; }
        public string ZoneType { get; private set; }
        public bool ShowRightArrow { get; private set; }
        public bool HasNoItems { get; private set; }
    }
}
