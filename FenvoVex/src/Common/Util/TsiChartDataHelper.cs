/*
 * Turns energy usage readings into bucketed chart rows and builds Syncfusion chart configurations
 * for usage reports. GetCharts picks a list of series builders from a map keyed by the report's
 * runtime type and runs each one. For line or column results it queries the report's linear chart
 * data again to size a date axis and a kWh axis. The line and column builders read the report's
 * GetCustomLinearChartData, and the doughnut builder reads RoundChartData and Colors. The two
 * GetDataForChart overloads walk a current period and a matching earlier period in lockstep, one
 * bucket per interval or calendar month, summing ST, T1 and T2 per key.
 */
using System.Collections.ObjectModel;
using FenvoVex.Model.TimeSeriesReports;
using FenvoVex.Model.TimeSeriesReports.Charts;
using FenvoVex.Resx;
using Syncfusion.Maui.Charts;

namespace FenvoVex.Common.Util;

public static class TsiChartDataHelper
{
    /// <summary>
    /// Chart builders per report type. GetCharts runs them in list order, so each report yields one
    /// chart per entry: hub and zone reports get a doughnut then a line chart, and appliance
    /// reports get a column chart then a line chart. The lookup uses the exact runtime type, so any
    /// type that is not a key here, subclasses of listed types included, makes the dictionary
    /// indexer throw KeyNotFoundException.
    /// </summary>
    private static readonly IReadOnlyDictionary<Type, List<Func<BaseTsiUsageReportItem, DateTime, DateTime, TimeSpan, bool, Task<ObservableCollection<ChartSeries>>>>>
        telemetryTypeCharts = new ReadOnlyDictionary<Type, List<Func<BaseTsiUsageReportItem, DateTime, DateTime, TimeSpan,bool, Task<ObservableCollection<ChartSeries>>>>>(
            new Dictionary<Type, List<Func<BaseTsiUsageReportItem, DateTime, DateTime, TimeSpan,bool, Task<ObservableCollection<ChartSeries>>>>>
            {
                {
                    typeof(TsiHubUsageReportItem), new List<Func<BaseTsiUsageReportItem, DateTime, DateTime, TimeSpan,bool, Task<ObservableCollection<ChartSeries>>>>
                    {
                        GetDoughnutSerie,
                        GetLineSeries,
                    }
                },
                {
                    typeof(TsiZoneUsageReportItem), new List<Func<BaseTsiUsageReportItem, DateTime, DateTime, TimeSpan,bool, Task<ObservableCollection<ChartSeries>>>>
                    {
                        GetDoughnutSerie,
                        GetLineSeries,
                    }
                },
                {
                    typeof(TsiApplianceUsageReportItem), new List<Func<BaseTsiUsageReportItem, DateTime, DateTime, TimeSpan,bool, Task<ObservableCollection<ChartSeries>>>>
                    {
                        GetColumnSeries,
                        GetLineSeries,
                    }
                },
            });

    /// <summary>
    /// Buckets raw readings per key into one TsiChartDataItem per interval over the current window.
    /// Each row is paired with the bucket at the same position in the earlier window. The result is
    /// keyed like the input dictionaries. All work is synchronous, so the returned task is already
    /// complete.
    /// </summary>
    public static async Task<Dictionary<string, ObservableCollection<TsiChartDataItem>>> GetDataForChart(
        IDictionary<string, List<TsiEnergyUsageReportData>> currentList,
        IDictionary<string, List<TsiEnergyUsageReportData>> previousList,
        DateTime startTime,
        DateTime endTime,
        TimeSpan interval,
        Color iconColor,
        TimeSpan? givenDifference = null)
    {
        var result = new Dictionary<string, ObservableCollection<TsiChartDataItem>>();
        DateTime previousStartTime = default;
        // Without givenDifference, the earlier window ends where the current one starts. A span of
        // more than one whole day is widened by a day: start 8 Mar 00:00 and end 14 Mar 00:00 give
        // 6 days, so the difference is 7 days and the earlier window starts 1 Mar. A span of
        // exactly one day, 8 to 9 Mar, stays one day and gives 7 Mar. The result is cut to
        // midnight.
        if (!givenDifference.HasValue)
        {
            var difference = (endTime - startTime).Days > TimeSpan.FromDays(1).Days ? endTime - startTime + TimeSpan.FromDays(1) : endTime - startTime;
            previousStartTime = startTime.Subtract(difference).Date;
        }
        else
        {
            // A given difference is subtracted as is, so the earlier start keeps startTime's time
            // of day instead of being cut to midnight.
            previousStartTime = startTime - givenDifference.Value;
        }

        var currentStartTime = startTime;
        var currentEndTime = endTime;
        // The earlier window is half-open and ends at midnight of the current start day.
        var previousEndTime = startTime.Date;
        // This flag selects the bucket width and the cursor step in all three branches below.
        var intervalInMonths = false;
        // An interval of exactly 28 days switches to calendar-month buckets. Both windows are
        // snapped to month boundaries, and the loops step by each month's own length instead of by
        // the interval.
        if (interval == TimeSpan.FromDays(28))
        {
            currentStartTime = new DateTime(currentStartTime.Year, currentStartTime.Month, 1);
            // The current end becomes midnight of the last day of the end month. With start 15 Jan
            // and end 10 Mar, the window is 1 Jan to 31 Mar 00:00, and the loop makes three
            // buckets (Jan, Feb, Mar), because the March bucket starts before 31 Mar.
            currentEndTime = new DateTime(currentEndTime.Year, currentEndTime.Month, DateTime.DaysInMonth(currentEndTime.Year, currentEndTime.Month));
            // The previous period begins on the first day of its own start month and ends on the
            // first day of the current start month.
            previousStartTime = new DateTime(previousStartTime.Year, previousStartTime.Month, 1);
            previousEndTime = new DateTime(previousEndTime.Year, previousEndTime.Month, 1);
            intervalInMonths = true;
        }

        // Only keys with at least one reading inside the half-open current window are kept. Keys
        // whose readings all fall outside it drop out of the result. The kept values are the full,
        // unfiltered lists.
        var withinCurrentTime = currentList
            .Where(x => x.Value.Any(y => y.TimeStampInDeviceZone >= currentStartTime && y.TimeStampInDeviceZone < currentEndTime))
            .ToDictionary(x => x.Key, x => x.Value);
        // Same test for the earlier window, applied to previousList. A key may be present here and
        // absent from the current set, or the reverse.
        var withinPreviousTime = previousList
            .Where(x => x.Value.Any(y => y.TimeStampInDeviceZone >= previousStartTime && y.TimeStampInDeviceZone < previousEndTime))
            .ToDictionary(x => x.Key, x => x.Value);

        // There are three cases. If any key has current data, one row list is built per such key
        // over the current window. Otherwise, if any key has earlier data, one list is built per
        // such key over the earlier window with zero current values. Otherwise a single all-zero
        // list is returned.
        if (withinCurrentTime.Count > 0)
        {
            //One series
            foreach (var dataPoint in withinCurrentTime)
            {
                var newList = new ObservableCollection<TsiChartDataItem>();
                // Both cursors start at midnight of their window start, even when the window
                // begins mid-day, and move together. Row n therefore always pairs current bucket n
                // with earlier bucket n.
                var currentTime = currentStartTime.Date;
                var previousTime = previousStartTime.Date;
                // The loop runs while the bucket start is before currentEndTime, so a last partial
                // bucket is still emitted. A window from 00:00 to 01:30 with a one-hour interval
                // gives rows at 00:00 and 01:00.
                while (currentTime < currentEndTime)
                {
                    var newReportData = new TsiChartDataItem
                    {
                        CurrentTimeFrame = currentTime,
                        Interval = interval,
                        Title = dataPoint.Key,
                        IconColor = iconColor
                    };
                    // Half-open bucket from currentTime to currentTime plus one step. In month
                    // mode the step is the day count of currentTime's month, which lands on the
                    // first of the next month because currentTime is a first-of-month there. The
                    // query is lazy and is enumerated again by each Sum below.
                    var existingData = intervalInMonths ?
                        dataPoint.Value.Where(x => x.TimeStampInDeviceZone >= currentTime && x.TimeStampInDeviceZone < currentTime.Add(TimeSpan.FromDays(DateTime.DaysInMonth(currentTime.Year, currentTime.Month)))) :
                        dataPoint.Value.Where(x => x.TimeStampInDeviceZone >= currentTime && x.TimeStampInDeviceZone < currentTime.Add(interval));

                    // An empty bucket sums to zero, so gaps in the data still produce a row, with
                    // zero current values.
                    newReportData.CurrentST = existingData.Sum(x => x.ST);
                    newReportData.CurrentT1 = existingData.Sum(x => x.T1);
                    newReportData.CurrentT2 = existingData.Sum(x => x.T2);

                    // Earlier values are filled only when the same key also has readings in the
                    // earlier window. Otherwise PreviousTimeFrame and the Previous fields keep
                    // their defaults.
                    if (withinPreviousTime.ContainsKey(dataPoint.Key))
                    {
                        // Materialised to a list so that Any, Last and the sums below all see one
                        // snapshot.
                        var previousData = intervalInMonths ?
                            withinPreviousTime[dataPoint.Key].Where(x => x.TimeStampInDeviceZone >= previousTime && x.TimeStampInDeviceZone < previousTime.Add(TimeSpan.FromDays(DateTime.DaysInMonth(previousTime.Year, previousTime.Month)))).ToList() :
                            withinPreviousTime[dataPoint.Key].Where(x => x.TimeStampInDeviceZone >= previousTime && x.TimeStampInDeviceZone < previousTime.Add(interval)).ToList();
                        newReportData.PreviousTimeFrame = previousTime;
                        if (previousData.Any())
                        {
                            // Position of the bucket's last reading within the key's full earlier
                            // list, used below to look at its neighbours. IndexOf finds it through
                            // the list's equality comparison for TsiEnergyUsageReportData.
                            var indexOfLast = withinPreviousTime[dataPoint.Key].IndexOf(previousData.Last());
                            // For intervals under one hour, a non-empty bucket counts only if its
                            // last reading passes one of the two neighbour tests below. For an
                            // hour or more, any reading in the bucket is enough. When neither test
                            // passes, the Previous fields stay at their defaults and
                            // PreviousDataExists is not set.
                            if (interval < TimeSpan.FromHours(1))
                            {
                                //if its the last item in the list
                                if (withinPreviousTime[dataPoint.Key].Last() != previousData.Last() &&
                                    previousData.Last().TimeStampInDeviceZone - withinPreviousTime[dataPoint.Key][indexOfLast + 1].TimeStampInDeviceZone <= interval)
                                {
                                    // First test: the bucket's last reading is not the list's
                                    // last, and its timestamp minus the next entry's timestamp is
                                    // at most the interval. The entry at indexOfLast + 1 exists
                                    // because the reading is not last.
                                    newReportData.PreviousST = previousData.Sum(x => x.ST);
                                    newReportData.PreviousT1 = previousData.Sum(x => x.T1);
                                    newReportData.PreviousT2 = previousData.Sum(x => x.T2);
                                    newReportData.PreviousDataExists = true;
                                }
                                else if (withinPreviousTime[dataPoint.Key].Last() == previousData.Last() && indexOfLast > 0 &&
                                         withinPreviousTime[dataPoint.Key][indexOfLast - 1].TimeStampInDeviceZone - previousData.Last().TimeStampInDeviceZone <= interval)
                                {
                                    // Second test: the bucket's last reading is the list's last,
                                    // an entry exists before it, and that entry's timestamp minus
                                    // the last reading's timestamp is at most the interval. A list
                                    // holding a single reading fails both tests.
                                    newReportData.PreviousST = previousData.Sum(x => x.ST);
                                    newReportData.PreviousT1 = previousData.Sum(x => x.T1);
                                    newReportData.PreviousT2 = previousData.Sum(x => x.T2);
                                    newReportData.PreviousDataExists = true;
                                }
                            }
                            else
                            {
                                newReportData.PreviousST = previousData.Sum(x => x.ST);
                                newReportData.PreviousT1 = previousData.Sum(x => x.T1);
                                newReportData.PreviousT2 = previousData.Sum(x => x.T2);
                                newReportData.PreviousDataExists = true;
                            }
                        }
                    }

                    newList.Add(newReportData);
                    // Fixed intervals add the interval to both cursors. Month mode adds each
                    // cursor's own month length, so an earlier cursor at 1 Feb moves 28 or 29 days
                    // while a current cursor at 1 Mar moves 31. This keeps both on the first of a
                    // month.
                    if (!intervalInMonths)
                    {
                        currentTime = currentTime.Add(interval);
                        previousTime = previousTime.Add(interval);
                    }
                    else
                    {
                        currentTime = currentTime.Add(TimeSpan.FromDays(DateTime.DaysInMonth(currentTime.Year, currentTime.Month)));
                        previousTime = previousTime.Add(TimeSpan.FromDays(DateTime.DaysInMonth(previousTime.Year, previousTime.Month)));
                    }
                }
                // Rows are added in time order. The order of keys in the result follows the
                // enumeration of withinCurrentTime.
                result.Add(dataPoint.Key, newList);
            }
        }
        else if (withinPreviousTime.Count > 0)
        {
            //there is not any data in to the current time, so get the previous
            foreach (var dataPoint in withinPreviousTime)
            {
                var newList = new ObservableCollection<TsiChartDataItem>();
                var currentTime = currentStartTime.Date;
                var previousTime = previousStartTime.Date;
                // This branch is bounded by the earlier window, so the row count follows its
                // length, not the current one's. Current values are zero, and CurrentTimeFrame
                // still advances in step from the current start.
                while (previousTime < previousEndTime)
                {
                    var newReportData = new TsiChartDataItem
                    {
                        CurrentTimeFrame = currentTime,
                        Interval = interval,
                        Title = dataPoint.Key,
                        IconColor = iconColor
                    };
                    newReportData.CurrentST = 0;
                    newReportData.CurrentT1 = 0;
                    newReportData.CurrentT2 = 0;
                    // A lazy query over the key's full earlier list. Unlike in the first branch,
                    // it is re-enumerated by each Any, Last and Sum call.
                    var previousData = intervalInMonths ?
                        dataPoint.Value.Where(x => x.TimeStampInDeviceZone >= previousTime && x.TimeStampInDeviceZone < previousTime.Add(TimeSpan.FromDays(DateTime.DaysInMonth(previousTime.Year, previousTime.Month)))) :
                        dataPoint.Value.Where(x => x.TimeStampInDeviceZone >= previousTime && x.TimeStampInDeviceZone < previousTime.Add(interval));
                    newReportData.PreviousTimeFrame = previousTime;
                    if (previousData.Any())
                    {
                        // Same neighbour logic as in the first branch. Here
                        // withinPreviousTime[dataPoint.Key] is the same list as dataPoint.Value.
                        var indexOfLast = withinPreviousTime[dataPoint.Key].IndexOf(previousData.Last());
                        if (interval < TimeSpan.FromHours(1))
                        {
                            //if its the last item in the list
                            if (withinPreviousTime[dataPoint.Key].Last() != previousData.Last() &&
                                previousData.Last().TimeStampInDeviceZone - withinPreviousTime[dataPoint.Key][indexOfLast + 1].TimeStampInDeviceZone <= interval)
                            {
                                // Reached when the bucket's last reading is not the list's last
                                // and lies within one interval, by this subtraction, of the next
                                // entry.
                                newReportData.PreviousST = previousData.Sum(x => x.ST);
                                newReportData.PreviousT1 = previousData.Sum(x => x.T1);
                                newReportData.PreviousT2 = previousData.Sum(x => x.T2);
                                newReportData.PreviousDataExists = true;
                            }
                            else if (withinPreviousTime[dataPoint.Key].Last() == previousData.Last() && indexOfLast > 0 &&
                                     withinPreviousTime[dataPoint.Key][indexOfLast - 1].TimeStampInDeviceZone - previousData.Last().TimeStampInDeviceZone <= interval)
                            {
                                // Reached when the bucket's last reading is the list's last and
                                // the entry before it lies within one interval, by this
                                // subtraction.
                                newReportData.PreviousST = previousData.Sum(x => x.ST);
                                newReportData.PreviousT1 = previousData.Sum(x => x.T1);
                                newReportData.PreviousT2 = previousData.Sum(x => x.T2);
                                newReportData.PreviousDataExists = true;
                            }
                        }
                        else
                        {
                            newReportData.PreviousST = previousData.Sum(x => x.ST);
                            newReportData.PreviousT1 = previousData.Sum(x => x.T1);
                            newReportData.PreviousT2 = previousData.Sum(x => x.T2);
                            newReportData.PreviousDataExists = true;
                        }
                    }

                    newList.Add(newReportData);
                    if (!intervalInMonths)
                    {
                        currentTime = currentTime.Add(interval);
                        previousTime = previousTime.Add(interval);
                    }
                    else
                    {
                        currentTime = currentTime.Add(TimeSpan.FromDays(DateTime.DaysInMonth(currentTime.Year, currentTime.Month)));
                        previousTime = previousTime.Add(TimeSpan.FromDays(DateTime.DaysInMonth(previousTime.Year, previousTime.Month)));
                    }
                }
                // Each earlier-only key gets its own list, keyed and titled by that key.
                result.Add(dataPoint.Key, newList);
            }
        }
        else
        {
            //there is not any data in the given time, so send a default
            var newList = new ObservableCollection<TsiChartDataItem>();
            var currentTime = currentStartTime.Date;
            var previousTime = previousStartTime.Date;
            // Default branch: rows span the current window with zero current and earlier values,
            // and PreviousDataExists is left unset. The single series is keyed and titled by
            // currentList's first key. currentList must therefore hold at least one entry, or
            // First() throws InvalidOperationException.
            while (currentTime < currentEndTime)
            {
                var newReportData = new TsiChartDataItem
                {
                    CurrentTimeFrame = currentTime,
                    Interval = interval,
                    Title = currentList.First().Key,
                    IconColor = iconColor
                };
                newReportData.CurrentST = 0;
                newReportData.CurrentT1 = 0;
                newReportData.CurrentT2 = 0;

                newReportData.PreviousST = 0;
                newReportData.PreviousT1 = 0;
                newReportData.PreviousT2 = 0;
                newReportData.PreviousTimeFrame = previousTime;

                newList.Add(newReportData);
                if (!intervalInMonths)
                {
                    currentTime = currentTime.Add(interval);
                    previousTime = previousTime.Add(interval);
                }
                else
                {
                    currentTime = currentTime.Add(TimeSpan.FromDays(DateTime.DaysInMonth(currentTime.Year, currentTime.Month)));
                    previousTime = previousTime.Add(TimeSpan.FromDays(DateTime.DaysInMonth(previousTime.Year, previousTime.Month)));
                }
            }

            result.Add(currentList.First().Key, newList);
        }

        // Task.FromResult wraps the dictionary that is already built; nothing runs asynchronously.
        return await Task.FromResult(result);
    }
    
    /// <summary>
    /// Re-buckets already built chart rows, for example into a coarser interval, over the same
    /// current and earlier windows as the other overload. Both windows are read from the one input
    /// dictionary: the current window by CurrentTimeFrame, the earlier one by PreviousTimeFrame.
    /// There is no sub-hour neighbour test here.
    /// </summary>
    public static async Task<Dictionary<string, ObservableCollection<TsiChartDataItem>>> GetDataForChart(
        IDictionary<string, List<TsiChartDataItem>> currentList,
        DateTime startTime,
        DateTime endTime,
        TimeSpan interval,
        Color iconColor,
        TimeSpan? givenDifference = null)
    {
        var result = new Dictionary<string, ObservableCollection<TsiChartDataItem>>();

        DateTime previousStartTime = default;

        if (!givenDifference.HasValue)
        {
            var difference = (endTime - startTime).Days > TimeSpan.FromDays(1).Days ? endTime - startTime + TimeSpan.FromDays(1) : endTime - startTime;
            
            previousStartTime = startTime.Subtract(difference).Date;
        }
        else
        {
            previousStartTime = startTime - givenDifference.Value;
        }

        var currentStartTime = startTime;
        var currentEndTime = endTime;
        // Unlike the other overload, outside month mode the earlier window ends at startTime
        // itself, not at its midnight.
        var previousEndTime = startTime;
        var intervalInMonths = false;

        if (interval == TimeSpan.FromDays(28))
        {
            currentStartTime = new DateTime(currentStartTime.Year, currentStartTime.Month, 1);
            currentEndTime = new DateTime(currentEndTime.Year, currentEndTime.Month, DateTime.DaysInMonth(currentEndTime.Year, currentEndTime.Month));
            previousStartTime = new DateTime(previousStartTime.Year, previousStartTime.Month, 1);
            previousEndTime = new DateTime(previousEndTime.Year, previousEndTime.Month, 1);
            intervalInMonths = true;
        }
        
        // Keeps keys with at least one row whose CurrentTimeFrame falls in the current window.
        var withinCurrentTime = currentList
            .Where(x => x.Value.Any(y => y.CurrentTimeFrame >= currentStartTime && y.CurrentTimeFrame < currentEndTime))
            .ToDictionary(x => x.Key, x => x.Value);
        // Reads the same currentList as above, but tests PreviousTimeFrame. A key is kept if any
        // of its rows carries an earlier time frame inside the earlier window.
        var withinPreviousTime = currentList
            .Where(x => x.Value.Any(y => y.PreviousTimeFrame >= previousStartTime && y.PreviousTimeFrame < previousEndTime))
            .ToDictionary(x => x.Key, x => x.Value);

        if (withinCurrentTime.Count > 0)
        {
            //One series
            foreach (var dataPoint in withinCurrentTime)
            {
                var newList = new ObservableCollection<TsiChartDataItem>();
                var currentTime = currentStartTime.Date;
                var previousTime = previousStartTime.Date;

                while (currentTime < currentEndTime)
                {
                    TsiChartDataItem newReportData = new()
                    {
                        CurrentTimeFrame = currentTime,
                        Interval = interval,
                        Title = dataPoint.Key,
                        IconColor = iconColor
                    };
                    
                    // Sums the current values of every input row whose CurrentTimeFrame falls in
                    // the new bucket. With 15-minute input rows and a one-hour interval, four
                    // input rows collapse into one output row.
                    IEnumerable<TsiChartDataItem> existingData = intervalInMonths ?
                        dataPoint.Value.Where(x => x.CurrentTimeFrame >= currentTime && x.CurrentTimeFrame < currentTime.Add(TimeSpan.FromDays(DateTime.DaysInMonth(currentTime.Year, currentTime.Month)))) :
                        dataPoint.Value.Where(x => x.CurrentTimeFrame >= currentTime && x.CurrentTimeFrame < currentTime.Add(interval));

                    newReportData.CurrentST = existingData.Sum(x => x.CurrentST);
                    newReportData.CurrentT1 = existingData.Sum(x => x.CurrentT1);
                    newReportData.CurrentT2 = existingData.Sum(x => x.CurrentT2);

                    if (withinPreviousTime.ContainsKey(dataPoint.Key))
                    {
                        IEnumerable<TsiChartDataItem> previousData = intervalInMonths ?
                            withinPreviousTime[dataPoint.Key].Where(x => x.PreviousTimeFrame >= previousTime && x.PreviousTimeFrame < previousTime.Add(TimeSpan.FromDays(DateTime.DaysInMonth(previousTime.Year, previousTime.Month)))).ToList() :
                            withinPreviousTime[dataPoint.Key].Where(x => x.PreviousTimeFrame >= previousTime && x.PreviousTimeFrame < previousTime.Add(interval)).ToList();

                        newReportData.PreviousTimeFrame = previousTime;

                        if (previousData.Any())
                        {
                            // Earlier values are summed over rows grouped by PreviousTimeFrame,
                            // which need not be the same rows as the current bucket.
                            // PreviousDataExists is copied from the bucket's last row only. A
                            // bucket whose last row lacks earlier data therefore reports none,
                            // even if other rows in it had some.
                            newReportData.PreviousST = previousData.Sum(x => x.PreviousST);
                            newReportData.PreviousT1 = previousData.Sum(x => x.PreviousT1);
                            newReportData.PreviousT2 = previousData.Sum(x => x.PreviousT2);
                            newReportData.PreviousDataExists = previousData.Last().PreviousDataExists;
                        }
                    }

                    newList.Add(newReportData);
                    if (!intervalInMonths)
                    {
                        currentTime = currentTime.Add(interval);
                        previousTime = previousTime.Add(interval);
                    }
                    else
                    {
                        currentTime = currentTime.Add(TimeSpan.FromDays(DateTime.DaysInMonth(currentTime.Year, currentTime.Month)));
                        previousTime = previousTime.Add(TimeSpan.FromDays(DateTime.DaysInMonth(previousTime.Year, previousTime.Month)));
                    }
                }
                result.Add(dataPoint.Key, newList);
            }
        }
        else if (withinPreviousTime.Count > 0)
        {
            //there is not any data in to the current time, so get the previous
            foreach (var dataPoint in withinPreviousTime)
            {
                var newList = new ObservableCollection<TsiChartDataItem>();
                var currentTime = currentStartTime.Date;
                var previousTime = previousStartTime.Date;
                
                while (previousTime < previousEndTime)
                {
                    // In the earlier-only and default branches of this overload, Title is not set
                    // on the rows.
                    var newReportData = new TsiChartDataItem
                    {
                        CurrentTimeFrame = currentTime,
                        Interval = interval,
                        IconColor = iconColor
                    };
                    newReportData.CurrentST = 0;
                    newReportData.CurrentT1 = 0;
                    newReportData.CurrentT2 = 0;

                    var previousData = intervalInMonths ?
                        dataPoint.Value.Where(x => x.PreviousTimeFrame >= previousTime && x.PreviousTimeFrame < previousTime.Add(TimeSpan.FromDays(DateTime.DaysInMonth(previousTime.Year, previousTime.Month)))) :
                        dataPoint.Value.Where(x => x.PreviousTimeFrame >= previousTime && x.PreviousTimeFrame < previousTime.Add(interval));

                    newReportData.PreviousTimeFrame = previousTime;
                    
                    if (previousData.Any())
                    {
                        if (previousData.Any())
                        {
                            // Same summing and PreviousDataExists rule as in the first branch,
                            // driven by the earlier window's length.
                            newReportData.PreviousST = previousData.Sum(x => x.PreviousST);
                            newReportData.PreviousT1 = previousData.Sum(x => x.PreviousT1);
                            newReportData.PreviousT2 = previousData.Sum(x => x.PreviousT2);
                            newReportData.PreviousDataExists = previousData.Last().PreviousDataExists;
                        }
                    }

                    newList.Add(newReportData);
                    if (!intervalInMonths)
                    {
                        currentTime = currentTime.Add(interval);
                        previousTime = previousTime.Add(interval);
                    }
                    else
                    {
                        currentTime = currentTime.Add(TimeSpan.FromDays(DateTime.DaysInMonth(currentTime.Year, currentTime.Month)));
                        previousTime = previousTime.Add(TimeSpan.FromDays(DateTime.DaysInMonth(previousTime.Year, previousTime.Month)));
                    }
                }
                result.Add(dataPoint.Key, newList);
            }
        }
        else
        {
            //there is not any data in the given time, so send a default
            var newList = new ObservableCollection<TsiChartDataItem>();
            var currentTime = currentStartTime.Date;
            var previousTime = previousStartTime.Date;
            while (currentTime < currentEndTime)
            {
                var newReportData = new TsiChartDataItem
                {
                    CurrentTimeFrame = currentTime,
                    Interval = interval,
                    IconColor = iconColor
                };
                newReportData.CurrentST = 0;
                newReportData.CurrentT1 = 0;
                newReportData.CurrentT2 = 0;

                newReportData.PreviousST = 0;
                newReportData.PreviousT1 = 0;
                newReportData.PreviousT2 = 0;
                newReportData.PreviousTimeFrame = previousTime;

                newList.Add(newReportData);
                if (!intervalInMonths)
                {
                    currentTime = currentTime.Add(interval);
                    previousTime = previousTime.Add(interval);
                }
                else
                {
                    currentTime = currentTime.Add(TimeSpan.FromDays(DateTime.DaysInMonth(currentTime.Year, currentTime.Month)));
                    previousTime = previousTime.Add(TimeSpan.FromDays(DateTime.DaysInMonth(previousTime.Year, previousTime.Month)));
                }
            }

            // The result is keyed by the first input key, so an empty currentList makes First()
            // throw InvalidOperationException.
            result.Add(currentList.First().Key, newList);
        }

        return await Task.FromResult(result);
    }
    
    /// <summary>
    /// Builds one chart configuration per builder registered for the report's type, in registration
    /// order. A builder that returns null or no series still yields a configuration, with the
    /// report title and an empty series collection.
    /// </summary>
    public static async Task<ObservableCollection<TsiChartConfig>> GetCharts(
        BaseTsiUsageReportItem report,
        DateTime startDate, DateTime endDate, 
        TimeSpan interval,
        bool keepOriginalPreviousDate = false)
    {
        var charts = new ObservableCollection<TsiChartConfig>();
        // The work runs on a thread-pool task that the caller awaits. The collection is returned
        // only after every builder has finished.
        await Task.Run(async () =>
        {
            var chartTypes = telemetryTypeCharts[report.GetType()];
            foreach (var chart in chartTypes)
            {
                var chartConfig = new TsiChartConfig
                {
                    Interval= interval,
                };
                var newChartSeriesCollection = new ChartSeriesCollection();

                // keepOriginalPreviousDate is passed as each builder's bool argument. The line and
                // column builders hand it on to GetCustomLinearChartData.
                var newSeries = await chart.Invoke(report, startDate, endDate, interval, keepOriginalPreviousDate);

                if (newSeries != null && newSeries.Any())
                {
                    // The type of the first series decides the axis setup and the legend for the
                    // whole chart.
                    var seriesType = newSeries[0].GetType();
                    //setting the DateTime Axis if it doesnt have one
                    if (newSeries.Count > 0 && chartConfig.SecondaryAxis == null)
                    {
                        //If its a line serie, we set the axis for productions and consumptions
                        if (seriesType == typeof(LineSeries) || seriesType == typeof(ColumnSeries))
                        {
                            var startTime = startDate;
                            var endTime = endDate;

                            // The data is fetched again only to find the axis maximum. This call
                            // always passes false as the last argument, whatever
                            // keepOriginalPreviousDate was.
                            var chartData = await report.GetCustomLinearChartData(startDate, endDate, interval, false);

                            // Largest CurrentTotal across all non-empty series. It stays 0.0 if
                            // every series is empty or all totals are at most zero.
                            var maximum = 0.0;

                            foreach (var dataSeries in chartData)
                            {
                                if (!dataSeries.Value.Any())
                                {
                                    continue;
                                }
                                var maxValue = dataSeries.Value.Max(x => x.CurrentTotal);
                                if (maxValue > maximum)
                                {
                                    maximum = maxValue;
                                }
                            }

                            // The checks run in order, and later matches overwrite earlier ones.
                            // An interval over one day gives Months, exactly one day keeps Days,
                            // and anything under 24 hours, sub-hour intervals included, ends as
                            // Hours.
                            var intervalType = DateTimeIntervalType.Days;
                            var title = LanguageResources.Day;
                            if (interval < TimeSpan.FromHours(1))
                            {
                                intervalType = DateTimeIntervalType.Minutes;
                                title = LanguageResources.Minute;
                            }

                            if (interval < TimeSpan.FromHours(24))
                            {
                                intervalType = DateTimeIntervalType.Hours;
                                title = LanguageResources.Hour;
                            }
                            if (interval > TimeSpan.FromDays(1))
                            {
                                intervalType = DateTimeIntervalType.Months;
                                title = LanguageResources.Month;
                            }

                            // For spans of at most one whole day, the axis runs exactly from
                            // startDate to endDate. Longer spans run from midnight of the start
                            // day to midnight after the end day, and column charts begin one day
                            // earlier still.
                            DateTime minimum;
                            if (seriesType == typeof(LineSeries))
                            {
                                minimum = (endDate - startDate).Days <= 1 ? startTime : startTime.Date;
                            }
                            else
                            {
                                minimum = (endDate - startDate).Days <= 1
                                    ? startTime
                                    : startTime.Date - TimeSpan.FromDays(1);
                            }

                            // The date axis is stored in PrimaxyAxis and the value axis in
                            // SecondaryAxis.
                            chartConfig.PrimaxyAxis = new DateTimeAxis
                            {
                                IntervalType = intervalType,
                                Minimum = minimum,
                                Maximum = (endDate - startDate).Days <= 1 ? endTime : endTime.Date + TimeSpan.FromDays(1),
                                EdgeLabelsDrawingMode = EdgeLabelsDrawingMode.Center,
                                Title = new ChartAxisTitle()
                                {
                                    Text = title
                                },
                            };
                            // The value axis runs from 0 to 110 % of the maximum in steps of a
                            // tenth: a maximum of 50 gives Maximum 55 and Interval 5. A maximum of
                            // 0 gives Maximum 0 and Interval 0.
                            chartConfig.SecondaryAxis = new NumericalAxis()
                            {
                                Minimum = 0,
                                Maximum = maximum * 1.1f,
                                Interval = Math.Round(maximum / 10, 2),
                                EdgeLabelsDrawingMode = EdgeLabelsDrawingMode.Hide,
                                Title = new ChartAxisTitle()
                                {
                                    Text = LanguageResources.kWh
                                }
                            };
                        }
                    }

                    foreach (var chartSeries in newSeries)
                    {
                        newChartSeriesCollection.Add(chartSeries);
                    }
                    // Both branches set a hidden legend, so legend visibility does not depend on
                    // the series type.
                    if (seriesType == typeof(DoughnutSeries))
                    {
                        chartConfig.Legend = new ChartLegend
                        {
                            IsVisible = false,
                        };
                    }
                    else
                    {
                        chartConfig.Legend = new ChartLegend
                        {
                            IsVisible = false,
                        };
                    }
                }

                // The title and series collection are assigned even when the builder returned
                // nothing.
                chartConfig.Title = report.Title;
                chartConfig.ChartData = newChartSeriesCollection;
                charts.Add(chartConfig);
            }
        });

        return charts;
    }

    /// <summary>
    /// Builds one LineSeries per key of the report's linear chart data, plotting CurrentTotal
    /// against CurrentTimeFrame. Each series uses the RoundChartTooltip template from the
    /// application's Styles resource dictionary. Null data gives null, and GetCharts then leaves
    /// that chart empty; empty data gives an empty collection.
    /// </summary>
    public static async Task<ObservableCollection<ChartSeries>> GetLineSeries(BaseTsiUsageReportItem report,
        DateTime startDate, DateTime endDate, TimeSpan interval, bool keepOriginalDifference = false)
    {
        var seriesCollection = new ObservableCollection<ChartSeries>();
        var data = await report.GetCustomLinearChartData(startDate, endDate, interval, keepOriginalDifference);
        if (data == null)
        {
            return null;
        }

        foreach (var dataSeries in data)
        {
            var lineSeries = new LineSeries
            {
                Label = dataSeries.Key,
                ItemsSource = dataSeries.Value,
                XBindingPath = nameof(TsiChartDataItem.CurrentTimeFrame),
                YBindingPath = nameof(TsiChartDataItem.CurrentTotal),
                TooltipTemplate = (DataTemplate)App.ResourceDictionary["Styles"]["RoundChartTooltip"],
                EnableTooltip = true,
            };
            // A key without an entry in report.Colors keeps the series' default fill.
            if (report.Colors != null && report.Colors.ContainsKey(dataSeries.Key))
            {
                lineSeries.Fill = report.Colors[dataSeries.Key];
            }
            seriesCollection.Add(lineSeries);
        }

        return seriesCollection;
    }

    /// <summary>
    /// Same shape as GetLineSeries but builds ColumnSeries, one per key, bound to the same
    /// properties and tooltip.
    /// </summary>
    public static async Task<ObservableCollection<ChartSeries>> GetColumnSeries(BaseTsiUsageReportItem report,
        DateTime startDate, DateTime endDate, TimeSpan interval, bool keepOriginalDifference = false)
    {
        var seriesCollection = new ObservableCollection<ChartSeries>();
        var data = await report.GetCustomLinearChartData(startDate, endDate, interval, keepOriginalDifference);
        if (data == null)
        {
            return null;
        }

        foreach (var dataSeries in data)
        {
            var columnSeries = new ColumnSeries
            {
                Label = dataSeries.Key,
                ItemsSource = dataSeries.Value,
                XBindingPath = nameof(TsiChartDataItem.CurrentTimeFrame),
                YBindingPath = nameof(TsiChartDataItem.CurrentTotal),
                TooltipTemplate = (DataTemplate)App.ResourceDictionary["Styles"]["RoundChartTooltip"],
                EnableTooltip = true,
            };
            // A key missing from report.Colors keeps the default column fill.
            if (report.Colors != null && report.Colors.ContainsKey(dataSeries.Key))
            {
                columnSeries.Fill = report.Colors[dataSeries.Key];
            }

            seriesCollection.Add(columnSeries);
        }

        return seriesCollection;
    }

    /// <summary>
    /// Returns null, so GetCharts leaves that chart empty, when RoundChartData is null or empty or
    /// has no item with a positive CurrentTotal. Otherwise it returns a single DoughnutSeries over
    /// RoundChartData.
    /// </summary>
    private static async Task<ObservableCollection<ChartSeries>> GetDoughnutSerie(BaseTsiUsageReportItem report, DateTime startDate, DateTime endDate, TimeSpan interval, bool keepOriginalDifference = false)
    {
        if (report.RoundChartData == null || !report.RoundChartData.Any() || !report.RoundChartData.Any(x => x.CurrentTotal > 0))
        {
            return null;
        }
        var doughnutSeries = new DoughnutSeries();

        doughnutSeries.ItemsSource = report.RoundChartData;
        // The X binding path is the name RoundChartXPath, resolved on each item of RoundChartData.
        // The Y path is CurrentTotal.
        doughnutSeries.XBindingPath = nameof(BaseTsiUsageReportItem.RoundChartXPath);
        doughnutSeries.YBindingPath = nameof(TsiChartDataItem.CurrentTotal);
        SetDoughnutColors(doughnutSeries, report);
        doughnutSeries.TooltipTemplate = (DataTemplate)App.ResourceDictionary["Styles"]["RoundChartTooltip"];
        doughnutSeries.EnableTooltip = true;
        var seriesCollection = new ObservableCollection<ChartSeries>();
        seriesCollection.Add(doughnutSeries);

        return await Task.FromResult(seriesCollection);
    }

    /// <summary>
    /// The palette is the Values of report.Colors in dictionary enumeration order, not matched to
    /// slices by key. A null Colors gives an empty palette list.
    /// </summary>
    private static void SetDoughnutColors(DoughnutSeries chartSeries, BaseTsiUsageReportItem report)
    {
        var colors = new List<Brush>();
        if (report.Colors != null)
        {
            foreach (var reportPaletteColor in report.Colors)
            {
                colors.Add(reportPaletteColor.Value);    
            }
        }
        
        chartSeries.PaletteBrushes = colors;
    }
}
