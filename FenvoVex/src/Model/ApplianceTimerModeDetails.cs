/*
 * Holds an appliance's timer sub-mode and its weekly list of Period entries. From that list it
 * derives which period applies now, which comes next, and which remain today or fall tomorrow.
 * Every derived property reads the current moment through App.GetDateTimeForHubTimeZone on each
 * access. It then matches periods by DayOfWeek and by StartTime and EndTime against that moment's
 * time of day. TimerPeriods must be assigned before any of these is read, because LINQ's Where
 * throws on a null source.
 */
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenvoVex.Model
{
    public class ApplianceTimerModeDetails
    {
        public string HubId { get; set; }

        public string ApplianceId { get; set; }

        public EStatusTwo? TimerMode { get; set; }

        public List<Period> TimerPeriods { get; set; }        

        public Period CurrentPeriod
        {
            get
            {
                var dateTime = (Microsoft.Maui.Controls.Application.Current as App).GetDateTimeForHubTimeZone(DateTime.UtcNow);
                var currentTime = dateTime.TimeOfDay;
                var dayOfWeek = dateTime.DayOfWeek;
                // Today's periods are ordered with the latest start first, so when periods overlap
                // the one that started latest wins. With 06:00–09:00 and 08:00–12:00 at 08:30, the
                // 08:00 period is returned. EndTime is exclusive, and null means no period covers
                // the current time.
                var period = TimerPeriods.Where(x => x.DayOfWeek == dayOfWeek).OrderByDescending(x => x.StartTime).FirstOrDefault(x => x.StartTime <= currentTime && x.EndTime > currentTime);
                return period?.Clone();
            }
        }

        public Period NextPeriod
        {
            get
            {
                var dateTime = (Microsoft.Maui.Controls.Application.Current as App).GetDateTimeForHubTimeZone(DateTime.UtcNow);
                var currentTime = dateTime.TimeOfDay;
                var dayOfWeek = dateTime.DayOfWeek;
                // When nothing starts later today, the search moves to the next day and returns
                // its earliest period, and an empty next day gives null. At 22:00 with one 06:00
                // period each day, tomorrow's 06:00 period is returned.
                var period = TimerPeriods.Where(x => x.DayOfWeek == dayOfWeek && x.StartTime > currentTime).OrderBy(x => x.StartTime).ToList();
                if (period == null || period.Count < 1)
                {
                    dateTime = dateTime.AddDays(1);
                    dayOfWeek = dateTime.DayOfWeek;
                    period = TimerPeriods.Where(x => x.DayOfWeek == dayOfWeek).OrderBy(x => x.StartTime).ToList();
                }
                return period?.FirstOrDefault();
            }
        }

        public List<Period> UpcomingPeriodsForToday
        {
            get
            {
                var dateTime = (Microsoft.Maui.Controls.Application.Current as App).GetDateTimeForHubTimeZone(DateTime.UtcNow);
                var currentTime = dateTime.TimeOfDay;
                var dayOfWeek = dateTime.DayOfWeek;
                // Only periods that start strictly after now count, so one starting exactly at the
                // current time is left out.
                var period = TimerPeriods.Where(x => x.DayOfWeek == dayOfWeek && x.StartTime > currentTime).OrderBy(x => x.StartTime).ToList();
                return period;
            }
        }

        public List<Period> UpcomingPeriodsForTomorrow
        {
            get
            {
                // One day is added to UTC before the conversion. Every period on the resulting
                // weekday is then returned, earliest first, whatever its time of day.
                var dateTime = (Microsoft.Maui.Controls.Application.Current as App).GetDateTimeForHubTimeZone(DateTime.UtcNow.AddDays(1));
                var dayOfWeek = dateTime.DayOfWeek;
                var period = TimerPeriods.Where(x => x.DayOfWeek == dayOfWeek).OrderBy(x => x.StartTime).ToList();
                return period;
            }
        }
    }
}
