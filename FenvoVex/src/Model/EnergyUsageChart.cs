/*
 * Bindable chart model in which an EnergyUsageChart holds a title and a list of
 * EnergyUsageChartDatapoint entries. Each datapoint carries an axis label, current and previous
 * period labels, a numeric value, and string forms of the current and previous period values.
 * Every setter skips work when the new value equals the old one and otherwise raises a change
 * notice for that property.
 */
using System;
using System.Collections.Generic;
using FenvoVex.Common.Validation;

namespace FenvoVex.Model
{
    public class EnergyUsageChart : ValidatableBase
    {
        private string _title;
        public string Title 
        { 
            get => _title;
            set
            {
                if (string.Equals(_title, value))
                    return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private List<EnergyUsageChartDatapoint> _datapoints;
        public List<EnergyUsageChartDatapoint> Datapoints
        { 
            get => _datapoints;
            set
            {
                // Compares list references, so adding or removing datapoints in the existing list
                // raises no notice for Datapoints.
                if (object.Equals(_datapoints, value))
                    return;
                _datapoints = value;
                OnPropertyChanged(nameof(Datapoints));
            }
        }

        /// <summary>
        /// Starts with an empty list so callers can add datapoints without a null check; assigning
        /// it through the property raises one notice during construction.
        /// </summary>
        public EnergyUsageChart()
        {
            Datapoints = new List<EnergyUsageChartDatapoint>();
        }
    }

    public class EnergyUsageChartDatapoint : ValidatableBase
    {
        private string _xLabel;
        public string XLabel
        {
            get => _xLabel;
            set
            {
                if (string.Equals(_xLabel, value))
                    return;
                _xLabel = value;
                OnPropertyChanged(nameof(XLabel));
            }
        }

        private string _period;
        public string Period
        {
            get => _period;
            set
            {
                if (string.Equals(_period, value))
                    return;
                _period = value;
                OnPropertyChanged(nameof(Period));
            }
        }

        private string _previousPeriod;
        public string PreviousPeriod
        {
            get => _previousPeriod;
            set
            {
                if (string.Equals(_previousPeriod, value))
                    return;
                _previousPeriod = value;
                OnPropertyChanged(nameof(PreviousPeriod));
            }
        }

        /// <summary>
        /// StringValue is stored separately from Value; changing one neither updates nor notifies
        /// the other.
        /// </summary>
        private string _stringValue;
        public string StringValue
        {
            get => _stringValue;
            set
            {
                if (string.Equals(_stringValue, value))
                    return;
                _stringValue = value;
                OnPropertyChanged(nameof(StringValue));
            }
        }

        private double _value;
        public double Value
        {
            get => _value;
            set
            {
                // Uses ==, so setting NaN over NaN still raises a notice because NaN never equals
                // itself, while 0.0 and -0.0 count as equal.
                if (_value == value)
                    return;
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        private string _previousPeriodStringValue;
        public string PreviousPeriodStringValue
        {
            get => _previousPeriodStringValue;
            set
            {
                if (string.Equals(_previousPeriodStringValue, value))
                    return;
                _previousPeriodStringValue = value;
                OnPropertyChanged(nameof(PreviousPeriodStringValue));
            }
        }
    }
}
