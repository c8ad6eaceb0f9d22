/*
 * Holds one period of a user's heating profile: a day number, start and end times and a target
 * temperature, tied to its parent profile by both id and reference. Each setter returns early on
 * an unchanged value, so change notifications fire only on real edits. The time and temperature
 * setters go through the base class's SetProperty and then also notify the matching formatted
 * string, so a bound view refreshes the text with the raw value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Akavache;
using FenvoVex.Common.Validation;

namespace FenvoVex.Model
{
    public class UserHeatingProfilePeriod : ValidatableBase
    {
        private Guid userHeatingProfileId;
        /// <summary>
        /// DayOfWeek is a plain short with no range check, and its setter notifies through
        /// OnPropertyChanged directly rather than through SetProperty.
        /// </summary>
        private short _dayOfWeek;
        private UserHeatingProfile _userHeatingProfile;

        public Guid UserHeatingProfileId
        {
            get { return userHeatingProfileId; }
            set
            {
                if (userHeatingProfileId == value)
                    return;
                userHeatingProfileId = value;
                OnPropertyChanged(nameof(UserHeatingProfileId));
            }
        }

        public short DayOfWeek
        {
            get { return _dayOfWeek; }
            set
            {
                if (_dayOfWeek == value)
                    return;
                _dayOfWeek = value;
                OnPropertyChanged(nameof(DayOfWeek));
            }
        }

        private TimeSpan _endTime;
        private TimeSpan _startTime;
        private short _temperature;

        [Required]
        public TimeSpan StartTime
        {
            get => _startTime;
            set
            {
                // This early return also skips the FormattedStartTime notification below when the
                // value has not changed.
                if (TimeSpan.Equals(_startTime, value)) return;
                SetProperty(ref _startTime, value);
                OnPropertyChanged(nameof(FormattedStartTime));
            }
        }

        public string FormattedStartTime
        {
            get
            {
                var span = StartTime;
                // Only the Hours and Minutes components are shown, so days and seconds are
                // dropped: a span of 1 day, 7 hours and 5 minutes reads "07:05".
                return $"{span.Hours.ToString("00")}:{span.Minutes.ToString("00")}";
            }
        }

        [Required]
        public TimeSpan EndTime
        {
            get => _endTime;
            set
            {
                if (TimeSpan.Equals(_endTime, value)) return;
                SetProperty(ref _endTime, value);
                OnPropertyChanged(nameof(FormattedEndTime));
            }
        }

        public string FormattedEndTime
        {
            get
            {
                var span = EndTime;
                return $"{span.Hours.ToString("00")}:{span.Minutes.ToString("00")}";
            }
        }

        [Required]
        public short Temperature
        {
            get => _temperature;
            set
            {
                if(_temperature == value) return;
                SetProperty(ref _temperature, value);
                OnPropertyChanged(nameof(FormattedTemperatureString));
            }
        }

        /// <summary>
        /// Appends a degree sign with no unit, so a Temperature of 21 reads "21°".
        /// </summary>
        public string FormattedTemperatureString => $"{Temperature}{'\u00B0'}";

        public UserHeatingProfile UserHeatingProfile
        {
            get { return _userHeatingProfile; }
            set
            {
                if (Equals(_userHeatingProfile, value)) return;
                _userHeatingProfile = value;
                OnPropertyChanged(nameof(UserHeatingProfile));
            }
        }
    }
}
