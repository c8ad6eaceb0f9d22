/*
 * Holds one appliance's identity, zone, display state and telemetry flags as a bindable,
 * validatable object. Most properties store their value through SetProperty. The hand-written
 * setters for ApplianceType, ZoneName, ModeToDisplay, InstallationDate and SeriesIdentifier skip
 * unchanged values. They also raise change notices for the computed properties that read them, so
 * views bound to Icon, OverviewIcon, ZoneDisplayName, InstallationDateString or
 * HasSeriesIdentifier refresh. FriendlyName is the one property marked Required for validation.
 * The icon getters map fixed ApplianceType strings, and for Icon also ModeToDisplay, onto icon
 * names.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Validation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace FenvoVex.Model
{
    public class Appliance : ValidatableBase
    {
        private string applianceId;
        private string applianceType;
        private string applianceModel;
        private string zoneId;
        private string friendlyName;
        private string securityCode;
        private string zoneName;

        public Appliance()
        {
        }

        public string ApplianceId
        {
            get => applianceId;
            set => SetProperty(ref applianceId, value, nameof(ApplianceId));
        }

        public string ApplianceType
        {
            get => applianceType;
            set
            {
                // The comparison is ordinal, so a change of letter case counts as a new type and
                // raises notices; an equal value, including null to null, returns before anything
                // is raised.
                if (string.Equals(applianceType, value, StringComparison.Ordinal))
                {
                    return;
                }
                // The field is assigned before the notices so that, when listeners react, the Icon
                // and OverviewIcon getters already read the new type.
                applianceType = value;
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged(nameof(OverviewIcon));
                OnPropertyChanged(nameof(ApplianceType));
            }
        }

        public string ApplianceModel
        {
            get => applianceModel;
            set => SetProperty(ref applianceModel, value, nameof(ApplianceModel));
        }

        public string ZoneId
        {
            get => zoneId;
            set => SetProperty(ref zoneId, value, nameof(ZoneId));
        }

        /// <summary>
        /// RequiredAttribute fails on null, empty or whitespace-only strings when this object is
        /// validated through DataAnnotations.
        /// </summary>
        [Required]
        public string FriendlyName
        {
            get => friendlyName;
            set => SetProperty(ref friendlyName, value, nameof(FriendlyName));
        }

        public string SecurityCode
        {
            get => securityCode;
            set => SetProperty(ref securityCode, value, nameof(SecurityCode));
        }

        public string ZoneName
        {
            get => zoneName;
            set
            {
                if (string.Equals(zoneName, value, StringComparison.Ordinal))
                {
                    return;
                }
                zoneName = value;
                // ZoneDisplayName is computed from ZoneName rather than stored, so it needs its
                // own notice here.
                OnPropertyChanged(nameof(ZoneDisplayName));
                OnPropertyChanged(nameof(ZoneName));
            }
        }

        /// <summary>
        /// Lower-casing first matters because ToTitleCase leaves all-capital words as they are:
        /// "LIVING ROOM" becomes "living room" and then "Living Room". Both steps use the current
        /// culture, and a null or empty zone name gives an empty string.
        /// </summary>
        public string ZoneDisplayName => string.IsNullOrEmpty(ZoneName) ? string.Empty : CultureInfo.CurrentCulture.TextInfo.ToTitleCase(ZoneName.ToLower());

        private Dictionary<string, string> productModelExtensions;
        public Dictionary<string, string> ProductModelExtensions
        {
            get => productModelExtensions;
            set => SetProperty(ref productModelExtensions, value, nameof(ProductModelExtensions));
        }

        private Mode modeToDisplay;
        public Mode ModeToDisplay
        {
            get => modeToDisplay;
            set
            {
                // Mode values are compared with ==, so only a real change raises notices.
                if (modeToDisplay == value)
                {
                    return;
                }

                modeToDisplay = value;
                // Only Icon depends on the mode; OverviewIcon ignores it and is not notified here.
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged(nameof(ModeToDisplay));
            }
        }

        private int currentSetpointTemperature;
        public int CurrentSetpointTemperature
        {
            get => currentSetpointTemperature;
            set => SetProperty(ref currentSetpointTemperature, value, nameof(CurrentSetpointTemperature));
        }

        private string setpointToDisplay;
        public string SetpointToDisplay
        {
            get => setpointToDisplay;
            set => SetProperty(ref setpointToDisplay, value, nameof(SetpointToDisplay));
        }

        private bool hasTelemetry = false;
        public bool HasTelemetry
        {
            get => hasTelemetry;
            set => SetProperty(ref hasTelemetry, value, nameof(HasTelemetry));
        }

        private bool overviewLoading;
        
        public bool OverviewLoading
        {
            get => overviewLoading;
            set => SetProperty(ref overviewLoading, value, nameof(OverviewLoading));
        }

        private bool hasError;
        public bool HasError
        {
            get => hasError;
            set => SetProperty(ref hasError, value, nameof(HasError));
        }

        private string extraModeDetailsToDisplay;

        public string ExtraModeDetailsToDisplay
        {
            get => extraModeDetailsToDisplay;
            set => SetProperty(ref extraModeDetailsToDisplay, value, nameof(ExtraModeDetailsToDisplay));
        }

        /// <summary>
        /// Icon for the appliance in the dashboard
        /// </summary>
        public string Icon
        {
            get
            {
                // In Standby and Standalone, storage and panel types get disabled artwork, while
                // cylinder types keep ic_cylinder in every mode. For example, "Storage Heater" in
                // Standby gives "ic_storage_disable", and in any other mode it gives "ic_storage".
                if (ModeToDisplay == Mode.Standby || ModeToDisplay == Mode.Standalone)
                {
                    // The type checks are exact, case-sensitive string matches, so a null type or
                    // any unlisted type falls through to the panel icons.
                    if (ApplianceType == "WaterHeater" || ApplianceType == "ASHW Cylinder")
                    {
                        return "ic_cylinder";
                    }

                    if (ApplianceType == "Quantum" || ApplianceType == "Storage Heater")
                    {
                        return "ic_storage_disable";
                    }
                    return "ic_panel_disable";
                }

                if (ApplianceType == "WaterHeater" || ApplianceType == "ASHW Cylinder")
                {
                    return "ic_cylinder";
                }

                if (ApplianceType == "Quantum" || ApplianceType == "Storage Heater")
                {
                    return "ic_storage";
                }
                return "ic_panel";
            }
        }

        /// <summary>
        /// Grey state held icon for the appliance overview and charts tabs
        /// </summary>
        public string OverviewIcon
        {
            get
            {
                // This uses the same type mapping as Icon's Standby branch but never reads
                // ModeToDisplay. An "ASHW Cylinder" always gives "ic_cylinder", and a "Quantum"
                // always gives "ic_storage_disable".
                if (ApplianceType == "WaterHeater" || ApplianceType == "ASHW Cylinder")
                {
                    return "ic_cylinder";
                }
                if (ApplianceType == "Quantum" || ApplianceType == "Storage Heater")
                {
                    return "ic_storage_disable";
                }
                return "ic_panel_disable";
            }
        }

        private bool isSelected = false;
        /// <summary>
        /// If true, we are overviewing this appliance
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value, nameof(IsSelected));
        }

        private bool hasLock;
        /// <summary>
        /// True if appliance is locked
        /// </summary>
        public bool HasLock
        {
            get => hasLock;
            set => SetProperty(ref hasLock, value, nameof(HasLock));
        }

        private DateTime? installationDate;
        public DateTime? InstallationDate
        {
            get => installationDate;
            set
            {
                if (installationDate == value)
                {
                    return;
                }
                installationDate = value;
                // InstallationDateString is derived from this value, so it is notified together
                // with it.
                OnPropertyChanged(nameof(InstallationDateString));
                OnPropertyChanged(nameof(InstallationDate));
            }
        }
        
        /// <summary>
        /// ToLocalTime converts a Utc or Unspecified kind as if it were UTC and leaves a Local kind
        /// unchanged. The result joins the current culture's short date and short time with one
        /// space, and a null date gives an empty string.
        /// </summary>
        public string InstallationDateString => InstallationDate == null 
            ? string.Empty 
            : InstallationDate.Value.ToLocalTime().ToShortDateString() + " " + InstallationDate.Value.ToLocalTime().ToShortTimeString();

        private bool isLast = false;
        /// <summary>
        /// Saves us having to select last item in list in base page
        /// </summary>
        public bool IsLast
        {
            get => isLast;
            set => SetProperty(ref isLast, value, nameof(IsLast));
        }

        private string firmwareVersion;

        public string FirmwareVersion
        {
            get => firmwareVersion;
            set => SetProperty(ref firmwareVersion, value, nameof(FirmwareVersion));
        }

        private string seriesIdentifier;
        /// <summary>
        /// i.e. "Panel" "Storage" "Heatpump" "Storage_200SB_Generic" "Storage_500SB_Generic"
        /// </summary>
        public string SeriesIdentifier
        {
            get => seriesIdentifier;
            set
            {
                if (string.Equals(seriesIdentifier, value, StringComparison.Ordinal))
                {
                    return;
                }
                // HasSeriesIdentifier reads this value, so it is notified before SeriesIdentifier
                // itself.
                seriesIdentifier = value;
                OnPropertyChanged(nameof(HasSeriesIdentifier));
                OnPropertyChanged(nameof(SeriesIdentifier));
            }
        }

        /// <summary>
        /// Whether the appliance has a series identifier 
        /// </summary>
        public bool HasSeriesIdentifier
        {
            get
            {
                // Null and empty both count as having no identifier; a whitespace-only string
                // counts as present.
                if (string.IsNullOrEmpty(SeriesIdentifier))
                {
                    return false;
                }

                return true;
            }
        }
    }
}
