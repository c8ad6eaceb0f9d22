// Stand-in for what the hubs and their appliances do: modes, set points, schedules, telemetry and hourly energy readings.
namespace FenvoVex.Server;

public static class Sim
{
    public const string WaterHeater = "WaterHeater";
    public const string HeatPumpHwc = "ASHW Cylinder";

    // EApplianceModes (flags) as the app numbers them.
    public const int Timer = 1, Boost = 2, Away = 4, Holiday = 8, Advance = 16, Frost = 32, Eco = 64, Manual = 128,
        Hygiene = 256, Shutdown = 2048, Normal = 8192, Standby = 16384;

    public static Store Store { get; set; }

    public static bool IsCylinder(string type) => type == WaterHeater || type == HeatPumpHwc;

    static bool IsStorage(string type) => type == "Quantum" || type == "Storage Heater";

    static bool Has(int modes, int flag) => (modes & flag) != 0;

    public static DateTime HourFloor(DateTime utc) => new(utc.Ticks - utc.Ticks % TimeSpan.TicksPerHour, DateTimeKind.Utc);

    /// <summary>A seed device has logged readings since 60 days before it is paired: its installation as the app sees it (the app drops readings older than an installation).</summary>
    public static DateTime InstalledSince(DateTime utc) => HourFloor(utc).AddDays(-60);

    #region Time zones

    static readonly Lazy<List<(int Id, string WindowsId, string DisplayName)>> _zones = new(() =>
    {
        var ids = new HashSet<string>();
        foreach (var tz in TimeZoneInfo.GetSystemTimeZones())
        {
            if (TimeZoneInfo.TryConvertIanaIdToWindowsId(tz.Id, out var win))
            {
                ids.Add(win);
            }
        }
        return ids.Select(TimeZoneInfo.FindSystemTimeZoneById)
            .OrderBy(t => t.BaseUtcOffset).ThenBy(t => t.Id, StringComparer.Ordinal)
            .Select((t, i) => (i + 1, t.Id, t.DisplayName)).ToList();
    });

    /// <summary>The hubs' time zones: Windows ids (as the app feeds them to TZConvert) from .NET's time-zone data.</summary>
    public static List<(int Id, string WindowsId, string DisplayName)> Zones => _zones.Value;

    public static TimeZoneInfo Tz(HubRec hub)
    {
        try
        {
            return hub.TimeZoneName != null ? TimeZoneInfo.FindSystemTimeZoneById(hub.TimeZoneName) : TimeZoneInfo.Utc;
        }
        catch (TimeZoneNotFoundException)
        {
            return TimeZoneInfo.Utc;
        }
    }

    public static DateTime Local(HubRec hub, DateTime utc) => TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), Tz(hub));

    /// <summary>A date the app sent: UTC and local (offset) values are converted, one without a zone is the hub's local time.</summary>
    public static DateTime ToUtc(HubRec hub, DateTime value)
    {
        if (value.Year < 2)
        {
            return DateTime.UtcNow;
        }
        if (value.Kind != DateTimeKind.Unspecified)
        {
            return value.ToUniversalTime();
        }
        var tz = Tz(hub);
        return tz.IsInvalidTime(value) ? TimeZoneInfo.ConvertTimeToUtc(value.AddHours(1), tz) : TimeZoneInfo.ConvertTimeToUtc(value, tz);
    }

    #endregion

    #region Appliance state

    /// <summary>A newly paired appliance in its factory state, with the readings it logged in the 60 days before.</summary>
    public static ApplianceRec NewAppliance(SeedAppliance seed, HubRec hub, string zoneId, string name)
    {
        var now = DateTime.UtcNow;
        var a = new ApplianceRec
        {
            ApplianceId = seed.ApplianceId,
            HubId = hub.HubId,
            ZoneId = zoneId,
            FriendlyName = name,
            ApplianceType = seed.ApplianceType,
            ApplianceModel = seed.ApplianceModel,
            InstallationDate = InstalledSince(now),
            ReadingsStart = InstalledSince(now),
        };
        switch (seed.ApplianceType)
        {
            case WaterHeater:
                (a.Modes, a.NormalTemp, a.BoostTemp, a.HygieneTemp, a.HygieneFrequency) = (Normal, 60, 65, 60, 7);
                break;
            case HeatPumpHwc:
                (a.Modes, a.NormalTemp, a.BoostTemp, a.HygieneTemp, a.HygieneFrequency) = (Normal, 55, 60, 60, 7);
                for (var d = 0; d < 7; d++)
                {
                    a.HpSchedule.AddRange(new[] { (0, 1), (360, 2), (540, 1), (1020, 2), (1320, 1) }
                        .Select(p => new HpPeriod { DayOfWeek = d, StartTime = p.Item1, Mode = p.Item2 }));
                }
                break;
            default:
                (a.Modes, a.StatusTwo, a.ManualTemp, a.BoostTemp, a.AwayTemp, a.SetbackTemp, a.OpenWindow) = (Timer, 0, 21, 25, 7, 16, true);
                for (var t = 0; t < 3; t++)
                {
                    a.Schedules[t] = Enumerable.Range(0, 7).SelectMany(d => FactoryPeriods(t, d)).ToList();
                }
                break;
        }
        Extend(a, hub);
        return a;
    }

    // Factory timer programmes: user timer (weekday mornings and evenings, weekends all day), home all day, out all day.
    static IEnumerable<Period> FactoryPeriods(int timer, int day)
    {
        var weekend = day == 0 || day == 6;
        var spans = timer switch
        {
            0 when weekend => new[] { (8.0, 22.5) },
            0 => new[] { (6.5, 8.5), (17.0, 22.0) },
            1 => new[] { (7.0, 22.5) },
            _ => new[] { (6.5, 8.0), (18.0, 22.5) },
        };
        return spans.Select(s => new Period { DayOfWeek = day, StartTime = TimeSpan.FromHours(s.Item1), EndTime = TimeSpan.FromHours(s.Item2), Temperature = 21 });
    }

    static TimeSpan End(Period p) => p.EndTime <= p.StartTime ? TimeSpan.FromDays(1) : p.EndTime;

    static Period PeriodAt(ApplianceRec a, DateTime local) =>
        a.Schedules.GetValueOrDefault(a.StatusTwo)?.FirstOrDefault(p =>
            p.DayOfWeek == (int)local.DayOfWeek && p.StartTime <= local.TimeOfDay && local.TimeOfDay < End(p));

    /// <summary>The next start or end of a timer period (UTC), where a timer override ends.</summary>
    static DateTime NextBoundary(ApplianceRec a, HubRec hub, DateTime utc)
    {
        var local = Local(hub, utc);
        var next = Enumerable.Range(0, 8).SelectMany(i =>
            {
                var date = local.Date.AddDays(i);
                return (a.Schedules.GetValueOrDefault(a.StatusTwo) ?? new())
                    .Where(p => p.DayOfWeek == (int)date.DayOfWeek)
                    .SelectMany(p => new[] { date + p.StartTime, date + End(p) });
            })
            .Where(t => t > local).DefaultIfEmpty(local.AddDays(1)).Min();
        return ToUtc(hub, next);
    }

    /// <summary>Ends the modes whose time is up (boost, away, holiday, a timer override).</summary>
    public static void Expire(ApplianceRec a, DateTime utc)
    {
        if (a.BoostEnd <= utc)
        {
            a.Modes = IsCylinder(a.ApplianceType) && Has(a.Modes, Boost) ? Normal : a.Modes & ~Boost;
            a.BoostEnd = null;
        }
        if (a.AwayUntil <= utc)
        {
            a.Modes &= ~Away;
            a.AwayUntil = null;
        }
        if (a.OverrideUntil <= utc)
        {
            a.Modes &= ~Advance;
            (a.OverrideTemp, a.OverrideUntil) = (null, null);
        }
        if (a.HolidayEnd <= utc)
        {
            a.Modes = Normal;
            a.HolidayEnd = null;
        }
    }

    /// <summary>The temperature the appliance aims at at a moment (0 = off, 255 = none, for storage heaters).</summary>
    public static int SetPointAt(ApplianceRec a, HubRec hub, DateTime utc)
    {
        var m = a.Modes;
        var boost = Has(m, Boost) && !(a.BoostEnd <= utc);
        if (a.ApplianceType == WaterHeater || a.ApplianceType == HeatPumpHwc)
        {
            if (Has(m, Standby) || (Has(m, Holiday) && !(a.HolidayEnd <= utc)))
            {
                return 0;
            }
            if (boost)
            {
                return a.BoostTemp;
            }
            if (Has(m, Hygiene))
            {
                return a.HygieneTemp;
            }
            if (a.ApplianceType == WaterHeater)
            {
                return a.NormalTemp;
            }
            var local = Local(hub, utc);
            var minute = (int)local.DayOfWeek * 1440 + (int)local.TimeOfDay.TotalMinutes;
            var period = a.HpSchedule.OrderBy(p => p.DayOfWeek * 1440 + p.StartTime).LastOrDefault(p => p.DayOfWeek * 1440 + p.StartTime <= minute)
                         ?? a.HpSchedule.OrderBy(p => p.DayOfWeek * 1440 + p.StartTime).LastOrDefault();
            return period?.Mode switch { 4 => 0, 1 => a.NormalTemp - 10, _ => a.NormalTemp };
        }
        if (boost)
        {
            return a.BoostTemp;
        }
        if (Has(m, Away) && !(a.AwayUntil <= utc))
        {
            return a.AwayTemp;
        }
        if (Has(m, Frost))
        {
            return 7;
        }
        if (Has(m, Standby) || Has(m, Shutdown))
        {
            return 0;
        }
        if (Has(m, Manual) || Has(m, Eco))
        {
            return a.ManualTemp;
        }
        if (a.OverrideTemp != null && !(a.OverrideUntil <= utc))
        {
            return a.OverrideTemp.Value;
        }
        var p = PeriodAt(a, Local(hub, utc));
        return p?.Temperature ?? (a.SetbackEnabled ? a.SetbackTemp : IsStorage(a.ApplianceType) ? 255 : 7);
    }

    /// <summary>What the hub does with a mode command for the appliance (as the app expects the telemetry to change).</summary>
    public static void ApplyMode(ApplianceRec a, HubRec hub, ModeSettings s)
    {
        var now = DateTime.UtcNow;
        Extend(a, hub);
        Expire(a, now);
        var on = s.Status != 0;
        var minutes = s.Time > 0 ? s.Time : 60;
        if (IsCylinder(a.ApplianceType))
        {
            var withNormal = a.ApplianceType == HeatPumpHwc ? Normal : 0;
            switch (s.ApplianceModes)
            {
                case Boost:
                    (a.Modes, a.BoostEnd, a.HolidayEnd) = (Boost | withNormal, now.AddMinutes(minutes), null);
                    a.BoostTemp = s.Temperature > 0 ? s.Temperature : a.BoostTemp;
                    break;
                case Holiday:
                    (a.Modes, a.HolidayEnd, a.BoostEnd) = (Holiday | withNormal, now.AddDays(Math.Max(1, s.NumberOfDays)), null);
                    break;
                default:
                    (a.Modes, a.BoostEnd, a.HolidayEnd) = (s.ApplianceModes, null, null);
                    break;
            }
            return;
        }
        switch (s.ApplianceModes)
        {
            case Advance when on:
                (a.Modes, a.OverrideTemp, a.OverrideUntil) = (a.Modes | Advance, s.Temperature, NextBoundary(a, hub, now));
                break;
            case Advance:
                (a.Modes, a.OverrideTemp, a.OverrideUntil) = (a.Modes & ~Advance, null, null);
                break;
            case Boost when on:
                (a.Modes, a.BoostTemp, a.BoostEnd) = (a.Modes | Boost, s.Temperature, now.AddMinutes(minutes));
                break;
            case Boost:
                (a.Modes, a.BoostEnd) = (a.Modes & ~Boost, null);
                break;
            case Away when on:
                (a.Modes, a.AwayTemp, a.AwayUntil) = ((a.Modes & ~Boost) | Away, s.Temperature, ToUtc(hub, s.Date));
                a.BoostEnd = null;
                break;
            case Away:
                (a.Modes, a.AwayUntil) = (a.Modes & ~Away, null);
                break;
            case Timer:
                (a.Modes, a.StatusTwo, a.BoostEnd, a.OverrideTemp, a.OverrideUntil) = (Timer, s.StatusTwo, null, null, null);
                break;
            case Manual:
            case Eco:
                (a.Modes, a.BoostEnd) = (s.ApplianceModes, null);
                a.ManualTemp = s.Temperature > 0 ? s.Temperature : a.ManualTemp;
                break;
            default:
                (a.Modes, a.BoostEnd) = (s.ApplianceModes, null);
                break;
        }
    }

    /// <summary>A new set point for the mode the appliance is in (in timer mode: until the next period starts or ends).</summary>
    public static void SetSetPoint(ApplianceRec a, HubRec hub, int temperature)
    {
        var now = DateTime.UtcNow;
        Extend(a, hub);
        Expire(a, now);
        if (IsCylinder(a.ApplianceType))
        {
            if (Has(a.Modes, Boost))
            {
                a.BoostTemp = temperature;
            }
            else
            {
                a.NormalTemp = temperature;
            }
        }
        else if (Has(a.Modes, Boost))
        {
            a.BoostTemp = temperature;
        }
        else if (Has(a.Modes, Away))
        {
            a.AwayTemp = temperature;
        }
        else if (Has(a.Modes, Manual) || Has(a.Modes, Eco))
        {
            a.ManualTemp = temperature;
        }
        else
        {
            (a.OverrideTemp, a.OverrideUntil) = (temperature, NextBoundary(a, hub, now));
        }
    }

    #endregion

    #region Telemetry

    /// <summary>Outdoor temperature (°C) by season and time of day.</summary>
    static double Outdoor(DateTime local) =>
        10 - 6 * Math.Cos(2 * Math.PI * (local.DayOfYear - 15) / 365.25) - 3 * Math.Cos(2 * Math.PI * (local.TimeOfDay.TotalHours - 4) / 24);

    static int RoomTemperature(HubRec hub, int setPoint, DateTime utc)
    {
        var target = setPoint >= 100 ? 20 : setPoint;
        return (int)Math.Round(Math.Max(Outdoor(Local(hub, utc)) + 3, target));
    }

    /// <summary>The appliance's telemetry as the hub reports it (ApplianceOverview).</summary>
    public static object Overview(ApplianceRec a, HubRec hub)
    {
        var now = DateTime.UtcNow;
        Expire(a, now);
        var sp = SetPointAt(a, hub, now);
        var seed = Store.SeedAppliance(a.ApplianceId);
        var boostLeft = Has(a.Modes, Boost) && a.BoostEnd != null ? (short)Math.Ceiling((a.BoostEnd.Value - now).TotalMinutes) : (short)0;
        if (IsCylinder(a.ApplianceType))
        {
            var capacity = seed?.Capacity ?? 150;
            return new
            {
                a.HubId, a.ApplianceId, a.ZoneId, a.StatusTwo, ApplianceModes = a.Modes,
                ActiveSetPointTemperature = sp,
                BoostTemperature = a.BoostTemp, BoostDuration = boostLeft,
                NormalTemperature = a.NormalTemp, HygieneTemperature = a.HygieneTemp, HygieneFrequency = a.HygieneFrequency,
                HolidayNumOfDays = a.HolidayEnd != null ? (int)Math.Ceiling((a.HolidayEnd.Value - now).TotalDays) : 0,
                Capacity = capacity,
                AvailableHotWater = (int)Math.Round(capacity * Math.Clamp((sp - 10) / 55.0, 0, 1)),
                HeatingUp = Has(a.Modes, Boost),
                LockStatus = a.Locked ? 2 : 0, ErrorCode = 0, WarningCode = 0, IsGreenEnergyActive = false,
            };
        }
        return new
        {
            a.HubId, a.ApplianceId, a.ZoneId, a.StatusTwo, ApplianceModes = a.Modes,
            RoomTemperature = RoomTemperature(hub, sp, now),
            ActiveSetPointTemperature = sp,
            BoostTemperature = a.BoostTemp, BoostDuration = boostLeft,
            AwayDateTime = Has(a.Modes, Away) && a.AwayUntil != null ? Local(hub, a.AwayUntil.Value) : (DateTime?)null,
            AwayTemperature = a.AwayTemp,
            OpenWindowEnabled = a.OpenWindow, EcoStartEnabled = a.EcoStart,
            SetbackEnabled = a.SetbackEnabled, SetbackEnabledInStatusFrame = a.SetbackEnabled, SetbackTemperature = a.SetbackTemp,
            ComfortStatus = Has(a.Modes, Timer) && PeriodAt(a, Local(hub, now)) != null,
            LockStatus = a.Locked ? 2 : 0, ErrorCode = 0, WarningCode = 0, IsGreenEnergyActive = false,
        };
    }

    #endregion

    #region Energy readings and reports

    static double RatedKw(ApplianceRec a)
    {
        var kw = Store.SeedAppliance(a.ApplianceId)?.RatedPowerKw ?? 0;
        return kw > 0 ? kw : a.ApplianceType switch { WaterHeater => 3.0, HeatPumpHwc => 0.8, _ when IsStorage(a.ApplianceType) => 2.0, _ => 1.0 };
    }

    /// <summary>kWh used in the hour that starts at the given UTC time, from the set point and the outdoor temperature.</summary>
    static double Energy(ApplianceRec a, HubRec hub, DateTime hourUtc)
    {
        var mid = hourUtc.AddMinutes(30);
        var sp = SetPointAt(a, hub, mid);
        if (sp == 0)
        {
            return 0;
        }
        var local = Local(hub, mid);
        if (IsCylinder(a.ApplianceType))
        {
            var draw = local.Hour is 6 or 7 ? 0.5 : local.Hour is >= 18 and <= 20 ? 0.4 : 0.05;
            return RatedKw(a) * draw * Math.Clamp((sp - 10) / 50.0, 0, 1.2);
        }
        var target = sp >= 100 ? 20 : sp;
        var load = Math.Clamp((target - Outdoor(local)) / 20, 0, 1);
        return RatedKw(a) * (IsStorage(a.ApplianceType) ? (local.Hour < 7 ? 2.5 : 0.3) * load : load);
    }

    /// <summary>Stores the readings of every hour completed since the last one stored.</summary>
    public static void Extend(ApplianceRec a, HubRec hub)
    {
        var end = HourFloor(DateTime.UtcNow);
        while (a.ReadingsStart.AddHours(a.Readings.Count) < end)
        {
            a.Readings.Add(Math.Round(Energy(a, hub, a.ReadingsStart.AddHours(a.Readings.Count)), 3));
        }
    }

    /// <summary>Energy split by tariff: storage heaters charge on the off-peak rate (T1, before 07:00) and top up on T2; the rest use the standard rate (ST).</summary>
    static (double T1, double T2, double St) Split(ApplianceRec a, HubRec hub, DateTime hourUtc, double kwh) =>
        !IsStorage(a.ApplianceType) ? (0, 0, kwh) : Local(hub, hourUtc).Hour < 7 ? (kwh, 0, 0) : (0, kwh, 0);

    static IEnumerable<(DateTime Hour, double T1, double T2, double St)> Readings(ApplianceRec a, HubRec hub, DateTime fromUtc, DateTime toUtc)
    {
        for (var i = 0; i < a.Readings.Count; i++)
        {
            var hour = a.ReadingsStart.AddHours(i);
            if (hour >= fromUtc && hour < toUtc)
            {
                var (t1, t2, st) = Split(a, hub, hour, a.Readings[i]);
                yield return (hour, t1, t2, st);
            }
        }
    }

    /// <summary>Time-series readings per appliance for GetTsiEnergyReportDataForHub (TS = Unix seconds).</summary>
    public static Dictionary<string, List<object>> TsiData(HubRec hub, DateTime startUtc, DateTime endUtc, bool raw, TimeSpan interval)
    {
        var step = raw || interval <= TimeSpan.Zero ? TimeSpan.FromHours(1) : interval;
        var result = new Dictionary<string, List<object>>();
        foreach (var a in Store.AppliancesOf(hub))
        {
            Extend(a, hub);
            result[a.ApplianceId] = Readings(a, hub, startUtc, endUtc)
                .GroupBy(r => new DateTimeOffset(r.Hour).ToUnixTimeSeconds() / (long)step.TotalSeconds * (long)step.TotalSeconds)
                .Select(g => (object)new
                {
                    TS = g.Key,
                    ST = Math.Round(g.Sum(r => r.St), 3),
                    T1 = Math.Round(g.Sum(r => r.T1), 3),
                    T2 = Math.Round(g.Sum(r => r.T2), 3),
                }).ToList();
        }
        return result;
    }

    /// <summary>The classic report: last 24 hours by hour, last 28 days by day, last year by month; each with the period before.</summary>
    public static object ClassicReport(HubRec hub, object zones)
    {
        var apps = Store.AppliancesOf(hub).ToList();
        apps.ForEach(a => Extend(a, hub));
        var hourNow = HourFloor(DateTime.UtcNow);
        var today = Local(hub, DateTime.UtcNow).Date;
        var month = new DateTime(today.Year, today.Month, 1);

        List<object> Series(int count, Func<int, DateTime> localStart, Func<DateTime, DateTime> next, Func<DateTime, DateTime> previous, bool utc) =>
            apps.SelectMany(a => Enumerable.Range(0, count).Select(i =>
            {
                var from = localStart(i);
                var to = next(from);
                (double T1, double T2, double St) Sum(DateTime f, DateTime t)
                {
                    var rs = Readings(a, hub, utc ? f : ToUtc(hub, f), utc ? t : ToUtc(hub, t)).ToList();
                    return (rs.Sum(r => r.T1), rs.Sum(r => r.T2), rs.Sum(r => r.St));
                }
                var c = Sum(from, to);
                var p = Sum(previous(from), previous(to));
                return (object)new
                {
                    a.ApplianceId, a.ZoneId, Datapoint = utc ? from : ToUtc(hub, from),
                    CT1 = Math.Round(c.T1, 3), CT2 = Math.Round(c.T2, 3), CS = Math.Round(c.St, 3),
                    PT1 = Math.Round(p.T1, 3), PT2 = Math.Round(p.T2, 3), PS = Math.Round(p.St, 3),
                };
            })).ToList();

        return new
        {
            hub.HubId,
            ZonesAndAppliances = zones,
            Last24Hours = Series(24, i => hourNow.AddHours(i - 24), f => f.AddHours(1), f => f.AddDays(-1), true),
            Last28Days = Series(28, i => today.AddDays(i - 27), f => f.AddDays(1), f => f.AddDays(-28), false),
            LastYear = Series(12, i => month.AddMonths(i - 11), f => f.AddMonths(1), f => f.AddYears(-1), false),
        };
    }

    #endregion
}

/// <summary>ApplianceModeSettings as the app sends it.</summary>
public class ModeSettings
{
    public int ApplianceModes { get; set; }
    public int Status { get; set; }
    public int Temperature { get; set; }
    public int Time { get; set; }
    public DateTime Date { get; set; }
    public int StatusTwo { get; set; }
    public int NumberOfDays { get; set; }
    public int Frequency { get; set; }
}
