/*
 * Provides the observable base for one usage report entry that chart views bind to. Derived items
 * supply the totals, title, colours and chart data, while this class owns the selection flag, the
 * report range and the custom start and end dates. CurrentPeriodString and PreviousPeriodString
 * are recomputed on every read from ReportRange, the custom dates and the current clock. Because
 * of that, each setter that feeds them raises change for both labels before raising its own name.
 * A subclass that overrides ReportRange or the custom dates takes over that notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common.Constants;
using FenvoVex.Model.TimeSeriesReports.Charts;
using Microsoft.Maui.Graphics;

namespace FenvoVex.Model.TimeSeriesReports
{
    public abstract class BaseTsiUsageReportItem : ObservableObject
    {
        private bool _isSelected = false;

        /// <summary>
        /// Raises change only when the value actually flips, so writing the same value twice is
        /// silent.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;

            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public abstract double CurrentTotal { get; }

        public abstract string Id { get; }

        public abstract double PreviousTotal { get; }

        public abstract string Title { get; }

        public abstract Dictionary<string, Color> Colors { get; }

        public abstract string RoundChartXPath { get; }

        public abstract bool IsCurrentTotalHigher { get; }

        private EnergyUsageReportRange _reportRange;

        /// <summary>
        /// Both period labels depend on the range, so a change re-notifies them; an equal value
        /// returns before any notification.
        /// </summary>
        public virtual EnergyUsageReportRange ReportRange
        {
            get => _reportRange;
            set
            {
                if (_reportRange == value)
                {
                    return;
                }

                _reportRange = value;
                OnPropertyChanged(nameof(CurrentPeriodString));
                OnPropertyChanged(nameof(PreviousPeriodString));
                OnPropertyChanged(nameof(ReportRange));
            }
        }

        public abstract ObservableCollection<BaseTsiUsageReportItem> RoundChartData { get; }

        private DateTime _customStartDate;
        /// <summary>
        /// Together with CustomEndDate, this is only consulted when ReportRange is CustomRange, yet
        /// either setter still re-notifies both period labels.
        /// </summary>
        public virtual DateTime CustomStartDate
        {
            get => _customStartDate;
            set
            {
                if (DateTime.Equals(_customStartDate, value))
                {
                    return;
                }

                _customStartDate = value;
                OnPropertyChanged(nameof(CurrentPeriodString));
                OnPropertyChanged(nameof(PreviousPeriodString));
                OnPropertyChanged(nameof(CustomStartDate));
            }
        }

        private DateTime _customEndDate;
        public virtual DateTime CustomEndDate
        {
            get => _customEndDate;
            set
            {
                if (DateTime.Equals(_customEndDate, value))
                {
                    return;
                }

                _customEndDate = value;
                OnPropertyChanged(nameof(CurrentPeriodString));
                OnPropertyChanged(nameof(PreviousPeriodString));
                OnPropertyChanged(nameof(CustomEndDate));
            }
        }

        /// <summary>
        /// Rebuilt on each read, so the label moves with DateTime.Now even when nothing was set.
        /// </summary>
        public string CurrentPeriodString
        {
            get
            {
                string currentPeriod;

                // For preset ranges Constants.TimeRanges gives offsets back from now: index 0 sets
                // the start and index 1 the end. If they were 7 days and zero, the label would run
                // from seven days ago to today. Last24Hours keeps the hour, padded to :00 and :59,
                // while other presets show whole days.
                if (ReportRange != EnergyUsageReportRange.CustomRange)
                {
                    if (ReportRange == EnergyUsageReportRange.Last24Hours)
                    {
                        currentPeriod = DateTime.Now.Subtract(Constants.TimeRanges[ReportRange][0]).ToString("dd MMM yyyy HH") + ":00 - " + DateTime.Now.Subtract(Constants.TimeRanges[ReportRange][1]).ToString("dd MMM yyyy HH") + ":59";
                    }
                    else
                    {
                        currentPeriod = DateTime.Now.Subtract(Constants.TimeRanges[ReportRange][0]).ToString("dd MMM yyyy") + " - " + DateTime.Now.Subtract(Constants.TimeRanges[ReportRange][1]).ToString("dd MMM yyyy");
                    }
                }
                else
                {
                    // A span of exactly 24 hours still counts as the 24-hour case.
                    bool isCase24Hrs = CustomEndDate - CustomStartDate <= TimeSpan.FromHours(24);
                    if (isCase24Hrs)
                    {
                        currentPeriod = CustomStartDate.ToString("dd MMM yyyy") + " - " + CustomEndDate.ToString("dd MMM yyyy");
                    }
                    else
                    {
                        currentPeriod = CustomStartDate.ToString("dd MMM yyyy HH") + ":00 - " + CustomEndDate.ToString("dd MMM yyyy HH") + ":59";
                    }
                }

                return currentPeriod;
            }
        }

        /// <summary>
        /// The previous window has the same length and ends where the current one starts.
        /// </summary>
        public string PreviousPeriodString
        {
            get
            {
                string previousPeriod;

                if (ReportRange != EnergyUsageReportRange.CustomRange)
                {
                    // Presets begin at now minus twice offset 0 and end at now minus offset 0.
                    // Day-level presets end one day earlier still, so the windows share no
                    // calendar day: with a 7-day offset, the previous label runs from 14 to 8 days
                    // ago.
                    if (ReportRange == EnergyUsageReportRange.Last24Hours)
                    {
                        previousPeriod = DateTime.Now.Subtract(TimeSpan.FromTicks(Constants.TimeRanges[ReportRange][0].Ticks * 2)).ToString("dd MMM yyyy HH") + ":00 - " + DateTime.Now.Subtract(Constants.TimeRanges[ReportRange][0]).ToString("dd MMM yyyy HH") + ":59";
                    }
                    else
                    {
                        previousPeriod = DateTime.Now.Subtract(TimeSpan.FromTicks(Constants.TimeRanges[ReportRange][0].Ticks * 2)).ToString("dd MMM yyyy") + " - " + DateTime.Now.Subtract(Constants.TimeRanges[ReportRange][0]).Subtract(TimeSpan.FromDays(1)).ToString("dd MMM yyyy");
                    }
                }
                else
                {
                    bool isCase24Hrs = CustomEndDate - CustomStartDate <= TimeSpan.FromHours(24);
                    TimeSpan difference;
                    // Spans whose whole-day count exceeds one are widened by a day before stepping
                    // back. Day 10 00:00 to day 13 00:00 is 3 days, so the difference is 4 days. A
                    // span of exactly one day has Days equal to 1 and is used unchanged.
                    if ((CustomEndDate - CustomStartDate).Days > TimeSpan.FromDays(1).Days)
                    {
                        difference = CustomEndDate - CustomStartDate + TimeSpan.FromDays(1);
                    }
                    else
                    {
                        difference = CustomEndDate - CustomStartDate;
                    }

                    // Date truncates the previous start to midnight, while the previous end is the
                    // exact custom start time.
                    var previousPeriodStartDate = CustomStartDate.Subtract(difference).Date;
                    var previousPeriodEndDate = CustomStartDate;
                    if (isCase24Hrs)
                    {
                        previousPeriod = previousPeriodStartDate.ToString("dd MMM yyyy") + " - " + previousPeriodEndDate.ToString("dd MMM yyyy");
                    }
                    else
                    {
                        previousPeriod = previousPeriodStartDate.ToString("dd MMM yyyy HH") + ":00 - " + previousPeriodEndDate.ToString("dd MMM yyyy HH") + ":59";
                    }
                }

                return previousPeriod;
            }
        }

        public abstract Task<Dictionary<string, ObservableCollection<TsiChartDataItem>>> GetCustomLinearChartData(DateTime startDate, DateTime endDate, TimeSpan interval, bool keepOriginalDifference = false);

        /// <summary>
        /// Toggles IsSelected through its property setter.
        /// </summary>
        public void SetSelectedNoTriggerUpdate()
        {
            if (IsSelected)
            {
                IsSelected = false;
            }
            else
            {
                IsSelected = true;
            }
        }
    }
}
