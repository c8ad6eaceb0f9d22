/*
 * Carries the values sent with a mode change: the mode, two status values, temperature, time,
 * date, a day count and a frequency.
 */
using FenvoVex.Common.Constants;
using System;

namespace FenvoVex.Model
{
    public class ApplianceModeSettings
    {
        public EApplianceModes ApplianceModes { get; set; }

        public ApplianceModeStatus Status { get; set; }

        public short Temperature { get; set; }

        public short Time { get; set; }

        public DateTime Date { get; set; }

        public EStatusTwo StatusTwo { get; set; }

        public byte NumberOfDays { get; set; }

        public byte Frequency { get; set; }
    }
}
