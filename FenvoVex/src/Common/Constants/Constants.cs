using System;
using System.Collections.Generic;
using System.Globalization;

namespace FenvoVex.Common.Constants
{
    /// <summary>
    /// App-wide constant values.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// For each fixed report range, two offsets back from now: [0] the start and [1] the end of the
        /// window (the end is now). CustomRange has no entry: it uses the dates the user picked.
        /// </summary>
        public static readonly IReadOnlyDictionary<EnergyUsageReportRange, TimeSpan[]> TimeRanges =
            new Dictionary<EnergyUsageReportRange, TimeSpan[]>
            {
                [EnergyUsageReportRange.Last24Hours] = new[] { TimeSpan.FromDays(1), TimeSpan.Zero },
                [EnergyUsageReportRange.Last7Days] = new[] { TimeSpan.FromDays(7), TimeSpan.Zero },
                [EnergyUsageReportRange.Last28Days] = new[] { TimeSpan.FromDays(28), TimeSpan.Zero },
                [EnergyUsageReportRange.LastYear] = new[] { TimeSpan.FromDays(365), TimeSpan.Zero }
            };

        /// <summary>
        /// The icons a zone can have (image names; "big_" or "zonescr_" after "ic_" gives the large and
        /// zone-screen variants). The first is the default.
        /// </summary>
        public static readonly IReadOnlyList<string> ZoneIconList = new[]
        {
            "ic_sofa", "ic_bed", "ic_bath", "ic_shower", "ic_dining", "ic_diningset", "ic_kettle", "ic_pan",
            "ic_chair", "ic_lamp", "ic_pillow", "ic_clothes", "ic_laundry", "ic_studio", "ic_tools", "ic_garage",
            "ic_attic", "ic_upstairs", "ic_conservatory", "ic_toysbear", "ic_toysbunny", "ic_water"
        };

        /// <summary>
        /// The colours a zone icon can have (hex RGB, as Color.ToHex writes them). The first is the default;
        /// reports cycle through the list.
        /// </summary>
        public static readonly IReadOnlyList<string> ZoneIconColorList = new[]
        {
            "#C81C5D", "#0D3BA8", "#4B137F", "#D62945", "#7000A5", "#0099CC", "#FDBD05", "#4D3A83", "#72246C", "#2F3F51"
        };

        /// <summary>
        /// Background colour per whole degree from 7 °C (index 0, blue) to 30 °C (index 23, red).
        /// </summary>
        public static readonly IReadOnlyList<string> TemperatureColourList = new[]
        {
            "#0D3BA8", "#153AA5", "#1D38A1", "#25379E", "#2E369B", "#363498", "#3E3394", "#463291",
            "#4E308E", "#562F8B", "#5E2E87", "#662C84", "#6F2B81", "#77297E", "#7F287A", "#872777",
            "#8F2574", "#972471", "#9F236D", "#A7216A", "#B02067", "#B81F64", "#C01D60", "#C81C5D"
        };

        /// <summary>
        /// Countries (English common names, as CountryListItem.Name holds them) where only social sign-in
        /// (no e-mail and password account) is offered.
        /// </summary>
        public static readonly IReadOnlyList<string> COUNTRIES_WITH_SOCIAL_ONLY_LOGIN = new[]
        {
            "Germany", "Netherlands", "Poland", "Spain"
        };

        /// <summary>
        /// Day names in the current culture, indexed like DayOfWeek (0 = Sunday).
        /// </summary>
        public static string[] WeekDays => CultureInfo.CurrentCulture.DateTimeFormat.DayNames;

        /// <summary>
        /// A zero-filled array, e.g. for a text characteristic written as empty.
        /// </summary>
        public static byte[] GetEmptyByteArray(short size)
        {
            return new byte[size];
        }
    }
}
