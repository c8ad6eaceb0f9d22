/*
 * Holds a zone's identity, display data, appliances and state as a bindable, validatable model.
 * Icon, IconColor, ZoneTypeDisplayName and ZoneApplianceType are derived on each read from
 * ZoneType and the appliance list, which is why the ZoneType and Appliances setters re-notify
 * them. Icon and IconColor fall back to type-based defaults while no explicit value is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Validation;
using FenvoVex.Resx;
using Microsoft.Maui.Graphics;

namespace FenvoVex.Model
{
    public class Zone : ValidatableBase
    {
        private string _icon;
        private Color _iconColor;
        private string _zoneId;
        private string _zoneName;
        private string _zoneSubText;
        private string _hubId;
        private string _zoneType;
        private int _temperature;
        private string _temperatureString;
        private Mode _modeToDisplay;
        private bool _hasTelemetry;
        private ZoneError _zoneError;

        public string ZoneId
        {
            get
            {
                return _zoneId;
            }

            set
            {
                if (string.Equals(_zoneId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _zoneId = value;
                OnPropertyChanged(nameof(ZoneId));
            }
        }

        /// <summary>
        /// Marked Required for data-annotation validation.
        /// </summary>
        [Required]
        public string ZoneName
        {
            get
            {
                return _zoneName;
            }

            set
            {
                if (string.Equals(_zoneName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _zoneName = value;
                OnPropertyChanged(nameof(ZoneName));
            }
        }

        /// <summary>
        /// Compares upper-cased strings, so "heating" and "Heating" both pick ZonesUppercase; any
        /// other type, null included, gives HotWaterUppercase. Icon, IconColor and
        /// ZoneApplianceType compare ZoneType exactly instead.
        /// </summary>
        public string ZoneTypeDisplayName => ZoneType?.ToUpper() == global::FenvoVex.Common.Constants.ZoneType.Heating.ToString().ToUpper() ? LanguageResources.ZonesUppercase : LanguageResources.HotWaterUppercase;

        public string ZoneSubText
        {
            get
            {
                return _zoneSubText;
            }

            set
            {
                if (string.Equals(_zoneSubText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _zoneSubText = value;
                OnPropertyChanged(nameof(ZoneSubText));
            }
        }

        public string HubId
        {
            get
            {
                return _hubId;
            }

            set
            {
                if (string.Equals(_hubId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _hubId = value;
                OnPropertyChanged(nameof(HubId));
            }
        }

        public string ZoneType
        {
            get
            {
                return _zoneType;
            }

            set
            {
                if (string.Equals(_zoneType, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Every property that reads ZoneType is re-notified before ZoneType itself.
                _zoneType = value;
                OnPropertyChanged(nameof(ZoneTypeDisplayName));
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged(nameof(IconColor));
                OnPropertyChanged(nameof(ZoneApplianceType));
                OnPropertyChanged(nameof(ZoneType));
            }
        }

        /// <summary>
        /// Only assigning a different list notifies; adding or removing items in place raises
        /// nothing.
        /// </summary>
        public List<Appliance> Appliances
        {
            get
            {
                return _appliances;
            }

            set
            {
                if (Equals(_appliances, value))
                {
                    return;
                }

                _appliances = value;
                OnPropertyChanged(nameof(NumberOfAppliances));
                OnPropertyChanged(nameof(ZoneApplianceType));
                OnPropertyChanged(nameof(Appliances));
            }
        }

        public string Icon
        {
            get
            {
                // An explicit icon wins unless it is null or empty. Otherwise the default depends
                // on whether ZoneType exactly equals WaterHeater.
                var zoneIconLongDescriptionCoal = ZoneType == global::FenvoVex.Common.Constants.ZoneType.WaterHeater.ToString() ? "ic_cylinder_disable" : "ic_zonescr_sofa";
                return string.IsNullOrEmpty(_icon) ? zoneIconLongDescriptionCoal : _icon;
            }

            set
            {
                if (string.Equals(_icon, value, StringComparison.Ordinal))
                {
                    return;
                }

                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        public Color IconColor
        {
            get
            {
                // A new default colour is parsed from its hex string on every read. Setting
                // IconColor to null brings the default back.
                Color iconColor = Color.FromArgb(ZoneType == global::FenvoVex.Common.Constants.ZoneType.WaterHeater.ToString() ? "#ff0d3ba8" : "#FFC81C5D");
                return _iconColor ?? iconColor;
            }

            set
            {
                if (Equals(_iconColor, value))
                {
                    return;
                }

                _iconColor = value;
                OnPropertyChanged(nameof(IconColor));
            }
        }

        /// <summary>
        /// Starts empty, so NumberOfAppliances is 0 and ZoneApplianceType is None until appliances
        /// are assigned. Field initialisers run before the constructor wherever they are declared.
        /// </summary>
        private List<Appliance> _appliances = new List<Appliance>();

        public int NumberOfAppliances
        {
            get
            {
                // A null list counts as 0.
                return Appliances?.Count ?? 0;
            }
        }

        public int Temperature
        {
            get
            {
                return _temperature;
            }

            set
            {
                if (_temperature == value)
                {
                    return;
                }

                _temperature = value;
                OnPropertyChanged(nameof(Temperature));
            }
        }

        public string TemperatureString
        {
            get
            {
                return _temperatureString;
            }

            set
            {
                if (string.Equals(_temperatureString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _temperatureString = value;
                OnPropertyChanged(nameof(TemperatureString));
            }
        }

        public Mode ModeToDisplay
        {
            get
            {
                return _modeToDisplay;
            }

            set
            {
                if (_modeToDisplay == value)
                {
                    return;
                }

                _modeToDisplay = value;
                OnPropertyChanged(nameof(ModeToDisplay));
            }
        }

        public bool HasTelemetry
        {
            get
            {
                return _hasTelemetry;
            }

            set
            {
                if (_hasTelemetry == value)
                {
                    return;
                }

                _hasTelemetry = value;
                OnPropertyChanged(nameof(HasTelemetry));
            }
        }

        public ZoneError ZoneError
        {
            get
            {
                return _zoneError;
            }

            set
            {
                if (_zoneError == value)
                {
                    return;
                }

                _zoneError = value;
                OnPropertyChanged(nameof(ZoneError));
            }
        }

        /// <summary>
        /// Classifies only heating zones that have at least one appliance. A null or empty list, or
        /// any other zone type, gives None. Type names match case-sensitively.
        /// </summary>
        public ZoneApplianceType ZoneApplianceType
        {
            get
            {
                if (Appliances == null || Appliances.Count == 0)
                {
                    return ZoneApplianceType.None;
                }

                if (ZoneType == global::FenvoVex.Common.Constants.ZoneType.Heating.ToString())
                {
                    // Both flags use All. Quantum with Storage Heater gives QuantumOnly, and
                    // appliances that are neither give QradOnly. A mix, such as Quantum with any
                    // other type, gives Mixed.
                    bool anyQuantumOrStorage = Appliances.All(x => x.ApplianceType == "Quantum" || x.ApplianceType == "Storage Heater");
                    bool anyQrad = Appliances.All(x => x.ApplianceType != "Quantum" && x.ApplianceType != "Storage Heater");

                    if (anyQuantumOrStorage)
                    {
                        return ZoneApplianceType.QuantumOnly;
                    }
                    else if (anyQrad)
                    {
                        return ZoneApplianceType.QradOnly;
                    }
                    else
                    {
                        return ZoneApplianceType.Mixed;
                    }
                }
                else
                {
                    return ZoneApplianceType.None;
                }
            }
        }
    }
}
