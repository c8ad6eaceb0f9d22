/*
 * Pairs a zone icon and colour, defaulting to each constant list's first entry.
 */
using FenvoVex.Common.Constants;

namespace FenvoVex.Model
{
    public class ZoneColorIcon
    {
        public string Icon { get; set; } = Constants.ZoneIconList[0];

        public string Color { get; set; } = Constants.ZoneIconColorList[0];
    }
}
