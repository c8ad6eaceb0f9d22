/*
 * Holds the displayed state of one appliance as change-notifying properties on top of
 * ValidatableBase. Every setter compares the incoming value with the stored one and returns early
 * when they match, so OnPropertyChanged is raised only on a real change. Setters whose value feeds
 * a computed property also raise that property's name. StatusTwo and ApplianceModes feed
 * ModeToDisplay, which picks one Mode by a fixed flag priority. ModeToDisplay, BoostDuration and
 * AwayDateTime then feed ModeExtraInfo, a short remaining-time text, while SetpointToDisplay, the
 * two temperature strings and HasLock are each derived from a single backing value.
 */
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Common.Validation;
using System;
using System.Diagnostics;

namespace FenvoVex.Model
{
    public class ApplianceOverview : ValidatableBase
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _hubId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _applianceId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _zoneId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EStatusTwo _statusTwo;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EApplianceModes _applianceModes;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int16? _roomTemperature;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime? _awayDateTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int16? _boostDuration;

        /// <summary>
        /// Starts as false rather than null, as do the eco-start, setback and comfort flags below.
        /// _setbackEnabledInStatusFrame has no initializer and starts as null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean? _openWindowEnabled = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean? _ecoStartEnabled = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean? _setbackEnabled = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean? _setbackEnabledInStatusFrame;

        /// <summary>
        /// Starts at 8, which SetbackTemperature and SetbackTemperatureString report until the
        /// setter assigns another value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Byte? _setbackTemperature = 8;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean? _comfortStatus = false;
        /// <summary>
        /// Starts at 21, so BoostTemperatureString reads "21˚" before any update.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int16? _boostTemperature = 21;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private UInt16? _availableHotWater;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Byte? _hygieneTemperature;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Byte? _normalTemperature;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Byte? _holidayNumOfDays;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Byte? _hygieneFrequency;

        /// <summary>
        /// Starts at 7 until AwayTemperature is assigned.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int16? _awayTemperature = 7;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int16? _activeSetPointTemperature;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int16? _capacity;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int16? _errorCode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int16? _warningCode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean? _isGreenEnergyActive;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean? _heatingUp;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Byte? _lockStatus;


        public String HubId
        {
            get => this._hubId;
            set
            {
                // The comparison is ordinal, so strings that differ only in case count as a change
                // and raise the event. Two nulls count as equal and raise nothing.
                if (String.Equals(this._hubId, value, StringComparison.Ordinal)) return;

                this._hubId = value;
                this.OnPropertyChanged(nameof(HubId));
            }
        }

        public String ApplianceId
        {
            get => this._applianceId;
            set
            {
                if (String.Equals(this._applianceId, value, StringComparison.Ordinal)) return;

                this._applianceId = value;
                this.OnPropertyChanged(nameof(ApplianceId));
            }
        }

        public String ZoneId
        {
            get => this._zoneId;
            set
            {
                if (String.Equals(this._zoneId, value, StringComparison.Ordinal)) return;

                this._zoneId = value;
                this.OnPropertyChanged(nameof(ZoneId));
            }
        }

        public EStatusTwo StatusTwo
        {
            get => this._statusTwo;
            set
            {
                if (this._statusTwo == value) return;

                this._statusTwo = value;
                // ModeToDisplay tests StatusTwo for the timer sub-modes, and ModeExtraInfo
                // switches on ModeToDisplay, so bindings to both are refreshed along with
                // StatusTwo itself.
                this.OnPropertyChanged(nameof(this.ModeToDisplay));
                this.OnPropertyChanged(nameof(this.ModeExtraInfo));
                this.OnPropertyChanged(nameof(StatusTwo));
            }
        }

        public EApplianceModes ApplianceModes
        {
            get => this._applianceModes;
            set
            {
                if (this._applianceModes == value) return;

                this._applianceModes = value;
                // Every branch of ModeToDisplay tests these flags, and ModeExtraInfo depends on
                // ModeToDisplay, so both names are raised again here.
                this.OnPropertyChanged(nameof(this.ModeToDisplay));
                this.OnPropertyChanged(nameof(this.ModeExtraInfo));
                this.OnPropertyChanged(nameof(this.ApplianceModes));
            }
        }

        public Int16? RoomTemperature
        {
            get => this._roomTemperature;
            set
            {
                // Nullable.Equals treats two nulls as equal and treats null against a value as
                // different. Clearing a value to null therefore notifies, but assigning null over
                // null does not.
                if (Nullable.Equals(this._roomTemperature, value)) return;

                this._roomTemperature = value;
                this.OnPropertyChanged(nameof(this.RoomTemperature));
            }
        }

        public Int16? ActiveSetPointTemperature
        {
            get { return _activeSetPointTemperature; }
            set
            {
                if (Nullable.Equals(_activeSetPointTemperature, value)) return;

                // SetProperty receives the backing field by reference for the update.
                // SetpointToDisplay is raised separately afterwards because it is computed from
                // this value.
                SetProperty(ref _activeSetPointTemperature, value, nameof(ActiveSetPointTemperature)); OnPropertyChanged(nameof(SetpointToDisplay));
            }
        }

        public String SetpointToDisplay
        {
            get
            {
                // Null and 255 both show as "--", and any other value shows as its number. For
                // example, 21 gives "21" and 255 gives "--".
                if (ActiveSetPointTemperature.HasValue) return ActiveSetPointTemperature == 255 ? "--" : ActiveSetPointTemperature.ToString();
                return "--";
            }
        }

        public Int16? BoostTemperature
        {
            get => this._boostTemperature;
            set
            {
                if (Nullable.Equals(this._boostTemperature, value)) return;

                this._boostTemperature = value;
                // BoostTemperatureString embeds this value, so it is raised as well.
                this.OnPropertyChanged(nameof(this.BoostTemperatureString));
                this.OnPropertyChanged(nameof(this.BoostTemperature));
            }
        }

        public DateTime? AwayDateTime
        {
            get => this._awayDateTime;
            set
            {
                if (Nullable.Equals(this._awayDateTime, value)) return;

                this._awayDateTime = value;
                // The Away branch of ModeExtraInfo counts down to this time, so its text changes
                // with it.
                this.OnPropertyChanged(nameof(this.ModeExtraInfo));
                this.OnPropertyChanged(nameof(this.AwayDateTime));
            }
        }
        public Int16? AwayTemperature
        {
            get => this._awayTemperature;
            set
            {
                if (Nullable.Equals(this._awayTemperature, value)) return;

                this._awayTemperature = value;
                this.OnPropertyChanged(nameof(this.AwayTemperature));
            }
        }

        public Int16? BoostDuration
        {
            get => this._boostDuration;
            set
            {
                if (Nullable.Equals(this._boostDuration, value)) return;

                this._boostDuration = value;
                // The Boost branch of ModeExtraInfo formats this duration, so its text changes
                // with it.
                this.OnPropertyChanged(nameof(this.ModeExtraInfo));
                this.OnPropertyChanged(nameof(this.BoostDuration));
            }
        }

        public Boolean? OpenWindowEnabled
        {
            get => this._openWindowEnabled;
            set
            {
                if (Nullable.Equals(this._openWindowEnabled, value)) return;

                this._openWindowEnabled = value;
                this.OnPropertyChanged(nameof(this.OpenWindowEnabled));
            }
        }

        public Boolean? EcoStartEnabled
        {
            get => this._ecoStartEnabled;
            set
            {
                if (Nullable.Equals(this._ecoStartEnabled, value)) return;

                this._ecoStartEnabled = value;
                this.OnPropertyChanged(nameof(EcoStartEnabled));
            }
        }

        public Boolean? SetbackEnabled
        {
            get => _setbackEnabled;
            set
            {
                if (Nullable.Equals(_setbackEnabled, value)) return;

                _setbackEnabled = value;
                OnPropertyChanged(nameof(SetbackEnabled));
            }
        }

        /// <summary>
        /// Has its own backing field apart from SetbackEnabled, and neither setter touches the
        /// other.
        /// </summary>
        public Boolean? SetbackEnabledInStatusFrame
        {
            get => this._setbackEnabledInStatusFrame;
            set
            {
                if (Nullable.Equals(this._setbackEnabledInStatusFrame, value)) return;

                this._setbackEnabledInStatusFrame = value;
                this.OnPropertyChanged(nameof(this.SetbackEnabledInStatusFrame));
            }
        }

        public Byte? SetbackTemperature
        {
            get => this._setbackTemperature;
            set
            {
                if (Nullable.Equals(this._setbackTemperature, value)) return;

                this._setbackTemperature = value;
                // SetbackTemperatureString is built from this value, so it is notified as well.
                this.OnPropertyChanged(nameof(this.SetbackTemperatureString));
                this.OnPropertyChanged(nameof(this.SetbackTemperature));
            }
        }

        public Boolean? ComfortStatus
        {
            get => this._comfortStatus;
            set
            {
                if (Nullable.Equals(this._comfortStatus, value)) return;

                this._comfortStatus = value;
                this.OnPropertyChanged(nameof(this.ComfortStatus));
            }
        }

        public UInt16? AvailableHotWater
        {
            get => this._availableHotWater;
            set
            {
                if (Nullable.Equals(this._availableHotWater, value)) return;

                this._availableHotWater = value;
                this.OnPropertyChanged(nameof(this.AvailableHotWater));
            }
        }

        public Byte? HygieneTemperature
        {
            get => this._hygieneTemperature;
            set
            {
                if (Nullable.Equals(this._hygieneTemperature, value)) return;

                this._hygieneTemperature = value;
                this.OnPropertyChanged(nameof(this.HygieneTemperature));
            }
        }

        public Byte? NormalTemperature
        {
            get => this._normalTemperature;
            set
            {
                if (Nullable.Equals(this._normalTemperature, value)) return;

                this._normalTemperature = value;
                this.OnPropertyChanged(nameof(this.NormalTemperature));
            }
        }

        public Byte? HolidayNumOfDays
        {
            get => this._holidayNumOfDays;
            set
            {
                if (Nullable.Equals(this._holidayNumOfDays, value)) return;

                this._holidayNumOfDays = value;
                this.OnPropertyChanged(nameof(this.HolidayNumOfDays));
            }
        }

        public Byte? HygieneFrequency
        {
            get => this._hygieneFrequency;
            set
            {
                if (Nullable.Equals(this._hygieneFrequency, value)) return;

                this._hygieneFrequency = value;
                this.OnPropertyChanged(nameof(this.HygieneFrequency));
            }
        }

        public Byte? LockStatus
        {
            get { return _lockStatus; }
            set
            {
                if (Nullable.Equals(_lockStatus, value)) return;

                // HasLock is computed from this value, so it is raised after the update.
                SetProperty(ref _lockStatus, value, nameof(LockStatus)); OnPropertyChanged(nameof(HasLock));
            }
        }

        /// <summary>
        /// Interpolating a null value adds nothing, so with no setback temperature the string is
        /// just "˚". A value of 8 gives "8˚".
        /// </summary>
        public String SetbackTemperatureString => $"{SetbackTemperature}˚";

        public String BoostTemperatureString => $"{BoostTemperature}˚";

        public Int16? Capacity
        {
            get => this._capacity;
            set
            {
                if (Nullable.Equals(this._capacity, value)) return;

                this._capacity = value;
                this.OnPropertyChanged(nameof(this.Capacity));
            }
        }

        public Int16? ErrorCode
        {
            get => this._errorCode;
            set
            {
                if (Nullable.Equals(this._errorCode, value)) return;

                this._errorCode = value;
                this.OnPropertyChanged(nameof(this.ErrorCode));
            }
        }

        public Int16? WarningCode
        {
            get => this._warningCode;
            set
            {
                if (Nullable.Equals(this._warningCode, value)) return;

                this._warningCode = value;
                this.OnPropertyChanged(nameof(this.WarningCode));
            }
        }

        public Boolean? IsGreenEnergyActive
        {
            get => this._isGreenEnergyActive;
            set
            {
                if (Nullable.Equals(this._isGreenEnergyActive, value)) return;

                this._isGreenEnergyActive = value;
                this.OnPropertyChanged(nameof(IsGreenEnergyActive));
            }
        }

        public Boolean? HeatingUp
        {
            get => this._heatingUp;
            set
            {
                if (Nullable.Equals(this._heatingUp, value)) return;

                this._heatingUp = value;
                this.OnPropertyChanged(nameof(HeatingUp));
            }
        }

        /// <summary>
        /// Resolves the ApplianceModes flags to one Mode by checking them in a fixed priority
        /// order, and the first flag found wins. For example, Boost|Away gives Boost, and TimerMode
        /// with StatusTwo OutAllDay gives OutAllDay. TimerMode maps to HomeAllDay, OutAllDay or
        /// UserTimer only when StatusTwo matches. Otherwise it falls through the SafeMode to
        /// Standby checks, so TimerMode|Standby with another StatusTwo gives Standby.
        /// </summary>
        public Mode ModeToDisplay
        {
            get
            {
                if (ApplianceModes.HasFlag(EApplianceModes.Boost))
                {
                    return Mode.Boost;
                }
                else if (ApplianceModes.HasFlag(EApplianceModes.Away))
                {
                    return Mode.Away;
                }
                else if (ApplianceModes.HasFlag(EApplianceModes.Eco))
                {
                    return Mode.Eco;
                }
                else if (ApplianceModes.HasFlag(EApplianceModes.FrostProtect))
                {
                    return Mode.Frost;
                }
                else if (ApplianceModes.HasFlag(EApplianceModes.Manual))
                {
                    return Mode.Manual;
                }
                else if (ApplianceModes.HasFlag(EApplianceModes.Advance))
                {
                    return Mode.Advance;
                }
                else if (ApplianceModes.HasFlag(EApplianceModes.TimerMode) && StatusTwo == EStatusTwo.HomeAllDay)
                {
                    return Mode.HomeAllDay;
                }
                else if (ApplianceModes.HasFlag(EApplianceModes.TimerMode) && StatusTwo == EStatusTwo.OutAllDay)
                {
                    return Mode.OutAllDay;
                }
                else if (ApplianceModes.HasFlag(EApplianceModes.TimerMode) && StatusTwo == EStatusTwo.UserTimer)
                {
                    return Mode.UserTimer;
                }
                else if (ApplianceModes.HasFlag(EApplianceModes.SafeMode))
                {
                    return Mode.SafeMode;
                }
                else if (ApplianceModes.HasFlag(EApplianceModes.Shutdown))
                {
                    return Mode.Shutdown;
                }
                else if (ApplianceModes.HasFlag(EApplianceModes.Standalone))
                {
                    return Mode.Standalone;
                }
                else if (ApplianceModes.HasFlag(EApplianceModes.Holiday))
                {
                    return Mode.Holiday;
                }
                else if (ApplianceModes.HasFlag(EApplianceModes.Hygiene))
                {
                    return Mode.Hygiene;
                }
                else if (ApplianceModes.HasFlag(EApplianceModes.Normal))
                {
                    return Mode.Normal;
                }
                else if (ApplianceModes.HasFlag(EApplianceModes.Standby))
                {
                    return Mode.Standby;
                }
                else
                {
                    // Plain Timer is returned only when TimerMode is set, StatusTwo is none of the
                    // three timer sub-modes, and none of SafeMode through Standby is set. With no
                    // recognised flag the result is None.
                    if (ApplianceModes.HasFlag(EApplianceModes.TimerMode))
                    {
                        return Mode.Timer;
                    }
                }
                return Mode.None;
            }
        }

        /// <summary>
        /// Produces a short remaining-time suffix for the Boost and Away modes, and the empty
        /// string for every other mode.
        /// </summary>
        public String ModeExtraInfo
        {
            get
            {
                var modeInfo = String.Empty;
                try
                {
                    // ModeToDisplay is evaluated again on each read, so the text follows the
                    // current flags and StatusTwo.
                    switch (this.ModeToDisplay)
                    {
                        case Mode.Boost:
                            // A null, zero or negative duration leaves the text empty.
                            var boostDuration = this.BoostDuration.GetValueOrDefault();
                            if (boostDuration > 0)
                            {
                                // BoostDuration is a count of minutes. The TimeSpan splits it into
                                // hour and minute parts, each with a leading space and left out
                                // when zero. For example, 90 gives " 1h 30m", 60 gives " 1h" and
                                // 45 gives " 45m".
                                var tsh = TimeSpan.FromMinutes(Convert.ToDouble(this.BoostDuration));
                                var h = tsh.Hours;
                                var m = tsh.Minutes;
                                modeInfo = (h > 0 ? $" {h}h" : string.Empty) + (m > 0 ? $" {m}m" : string.Empty);
                            }
                            break;
                        case Mode.Away:
                            // An unset end time, or one equal to DateTime.MinValue, leaves the
                            // text empty.
                            if (this.AwayDateTime.HasValue && this.AwayDateTime.Value != DateTime.MinValue)
                            {
                                // The current moment is the value App.GetDateTimeForHubTimeZone
                                // returns for UTC now, and AwayDateTime is measured against it. If
                                // Application.Current is not an App, the cast yields null and the
                                // call throws, which the catch below turns into an empty result.
                                var currentTime = (Microsoft.Maui.Controls.Application.Current as App).GetDateTimeForHubTimeZone(DateTime.UtcNow);
                                var awayTime = this.AwayDateTime.Value;
                                var diff = awayTime - currentTime;
                                var ts = diff;
                                var d = ts.Days;
                                var h = ts.Hours;
                                var m = ts.Minutes;
                                // Whole days take precedence: 2 days 5 hours left gives "2d",
                                // while 3 hours 15 minutes gives " 3h 15m". An away time already
                                // in the past yields parts that are zero or negative, so neither
                                // branch adds text and the result is empty.
                                if (d > 0)
                                {
                                    modeInfo = $"{d}d";
                                }
                                else
                                {
                                    modeInfo = (h > 0 ? $" {h}h" : string.Empty) + (m > 0 ? $" {m}m" : string.Empty);
                                }
                            }
                            break;
                    }
                }
                catch
                {
                }

                // Any exception inside the switch is swallowed. Each branch assigns modeInfo only
                // as its last step, so after an exception the caller gets the empty string.
                return modeInfo;
            }
        }

        /// <summary>
        /// This is a lifted comparison: null, 0 and 1 all give false, while 2 and above give true.
        /// </summary>
        public bool HasLock => LockStatus > 1;

        public ApplianceOverview()
        {
        }
    }
}
