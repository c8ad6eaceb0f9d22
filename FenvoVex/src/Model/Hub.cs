/*
 * Holds a hub's identity, location, time zone, ownership and connection data as bindable
 * properties. Each setter returns early when the value is unchanged and otherwise raises
 * PropertyChanged for itself and for any computed property that reads it. Connection status is
 * never updated by those setters. Callers set NumberOfAppliances, LastTelemDate or ConnectionState
 * first, then call SetConnectionStatus, which applies either the telemetry rule or the numeric
 * cloud-state rule. ListSubtitle reads the same "ShowConnectionStateByTelem" preference to decide
 * whether to flag hubs without appliances. FriendlyName, Postcode and Country carry
 * DataAnnotations Required rules whose messages come from LanguageResources.
 */
using Newtonsoft.Json;
using FenvoVex.Resx;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Validation;
using System.ComponentModel.DataAnnotations;
using Microsoft.Maui.Storage;

namespace FenvoVex.Model;

/// <summary>
/// OnPropertyChanged, which every setter calls, is inherited from the base type rather than
/// declared here.
/// </summary>
public class Hub : ValidatableBase
{
    /// <summary>
    /// Stays Unknown until SetConnectionStatus runs at least once.
    /// </summary>
    private HubConnectionStatus _connectionStatus = HubConnectionStatus.Unknown;
    public HubConnectionStatus ConnectionStatus
    {
        get => _connectionStatus;
        set
        {
            // Skipping equal values means recomputing the same status raises no notification.
            if (_connectionStatus == value)
                return;

            _connectionStatus = value;
            OnPropertyChanged(nameof(ConnectionStatus));
        }
    }

    /// <summary>
    /// Based on the HUB settings of which infomration to use to determine HUB online state, the
    /// the HUB online status either uses cloud telemetry, or the old method of using the status
    /// of log connection in the cloud database
    /// </summary>
    /// <param name="showConnectionStateByTelem"></param>
    public void SetConnectionStatus(bool showConnectionStateByTelem)
    {
        // Any exception falls through to the catch, which reports Unknown; one case is AddMinutes
        // overflowing when LastTelemDate is near DateTime.MaxValue.
        try
        {
            // When this is false, ConnectionState maps -2 to Unknown, -1 to Issue and 0 to
            // Offline. Every other value maps to Online, including positives and values below -2
            // such as -5.
            if (showConnectionStateByTelem)
            {
                // Hub has not reported any appliances, there's no real way for the app to
                // know whether the hub is online or not in this case.
                if (this.NumberOfAppliances == 0)
                {
                    // A zero appliance count takes priority, so an existing LastTelemDate is
                    // ignored here.
                    this.ConnectionStatus = HubConnectionStatus.NoAppliances;
                }
                else
                {
                    // when we have a last telem date, we can say if we are past 3 mintues
                    // ago we are offline, otheriwse we are online.
                    if (this.LastTelemDate != null)
                    {
                        // DateTime comparison ignores Kind, so the window only works if
                        // LastTelemDate holds UTC. For example, with telemetry at 10:00 UTC,
                        // 10:02:59 gives Online, exactly 10:03:00 still gives Online because the
                        // check is inclusive, and 10:03:01 gives Offline.
                        this.ConnectionStatus = LastTelemDate.Value.AddMinutes(3) >= DateTime.UtcNow ? HubConnectionStatus.Online : HubConnectionStatus.Offline;
                    }
                    else
                    {
                    // The HUB has appliances but there are no telem records, so we cannot
                    // say with any certaintly whether the HUB is connected
                    this.ConnectionStatus = HubConnectionStatus.Unknown;
                    }
                }
            }
            else
            {
                // Use the cloud data to determine whether there are any issues with connection,
                this.ConnectionStatus = ConnectionState switch
                {
                    // -2 not set
                    -2 => HubConnectionStatus.Unknown,

                    // HUB reporting something has gone wrong with connectivity
                    -1 => HubConnectionStatus.Issue,

                    // 0 reported, hub is definitely offline
                    0 => HubConnectionStatus.Offline,

                    _ => HubConnectionStatus.Online,
                };
            }
        }
        catch
        {
            // Keeps the status defined after a failure instead of leaving the previous value.
            ConnectionStatus = HubConnectionStatus.Unknown;
        }
    }

    /// <summary>
    /// This value is computed for display and is left out of Newtonsoft serialization.
    /// </summary>
    [JsonIgnore]
    public string ListSubtitle
    {
        get
        {
            // The preference is read from device storage on every get, with false as the default.
            // Changing the preference raises no notification, so bound views refresh only when
            // HubId or NumberOfAppliances changes.
            if (Preferences.Get("ShowConnectionStateByTelem", false))
            {
                if (NumberOfAppliances == 0)
                {
                    // For a HubId of "H1" with zero appliances, this gives "H1 [" plus the
                    // localized no-appliances text plus "]". A null HubId concatenates as an empty
                    // string.
                    return HubId + " [" + LanguageResources.NoAppliances + "]";
                }
            }

            // Returns HubId unchanged, which can be null.
            return HubId;
        }
    }

    private string? _hubId;
    public string? HubId
    {
        get => _hubId;
        set
        {
            // The comparison is ordinal, so a change of letter case alone counts as a new value.
            if (string.Equals(_hubId, value, StringComparison.Ordinal))
                return;

            _hubId = value;
            // ListSubtitle embeds HubId, so it is notified as well.
            OnPropertyChanged(nameof(ListSubtitle));
            OnPropertyChanged(nameof(HubId));
        }
    }

    private string? _securityCode;
    public string? SecurityCode
    {
        get => _securityCode;
        set
        {
            if (string.Equals(_securityCode, value, StringComparison.Ordinal))
                return;

            _securityCode = value;
            OnPropertyChanged(nameof(SecurityCode));
        }
    }
    private string? _bluetoothName;
    public string? BluetoothName
    {
        get => _bluetoothName;
        set
        {
            if (string.Equals(_bluetoothName, value, StringComparison.Ordinal))
                return;

            _bluetoothName = value;
            OnPropertyChanged(nameof(BluetoothName));
        }
    }

    private int _numberOfZones;
    public int NumberOfZones
    {
        get => _numberOfZones;
        set
        {
            if (_numberOfZones == value)
                return;

            _numberOfZones = value;
            OnPropertyChanged(nameof(NumberOfZones));
        }
    }

    private int _numberOfAppliances;
    public int NumberOfAppliances
    {
        get => _numberOfAppliances;
        set
        {
            if (_numberOfAppliances == value)
                return;

            _numberOfAppliances = value;
            // ListSubtitle is re-notified because its appliance check depends on this count, but
            // ConnectionStatus is not recomputed.
            OnPropertyChanged(nameof(ListSubtitle));
            OnPropertyChanged(nameof(NumberOfAppliances));
        }
    }

    /// <summary>
    /// This backing field defaults to 0, which SetConnectionStatus maps to Offline, not Unknown.
    /// Only an explicit -2 yields Unknown.
    /// </summary>
    private int _connectionState;
    public int ConnectionState
    {
        get => _connectionState;
        set
        {
            if (_connectionState == value)
                return;

            _connectionState = value;
            OnPropertyChanged(nameof(ConnectionState));
        }
    }



    private string? _friendlyName;
    /// <summary>
    /// Required rejects null, empty and whitespace-only names and reports the HubNameIsRequired
    /// resource message.
    /// </summary>
    [Required(ErrorMessageResourceType = typeof(LanguageResources), ErrorMessageResourceName = "HubNameIsRequired")]
    public string? FriendlyName
    {
        get => _friendlyName;
        set
        {
            if (string.Equals(_friendlyName, value, StringComparison.Ordinal))
                return;

            _friendlyName = value;
            OnPropertyChanged(nameof(FriendlyName));
        }
    }

    private string? _firmwareVersion;
    public string? FirmwareVersion
    {
        get => _firmwareVersion;
        set
        {
            if (string.Equals(_firmwareVersion, value, StringComparison.Ordinal))
                return;

            _firmwareVersion = value;
            OnPropertyChanged(nameof(FirmwareVersion));
        }
    }

    private DateTime? _installationDate;
    public DateTime? InstallationDate
    {
        get => _installationDate;
        set
        {
            // Nullable DateTime equality compares ticks only, so values differing only in Kind
            // count as unchanged.
            if (_installationDate == value)
                return;

            _installationDate = value;
            OnPropertyChanged(nameof(InstallationDateString));
            OnPropertyChanged(nameof(InstallationDate));
        }
    }

    /// <summary>
    /// Returns an empty string when the date is null. Otherwise it shows the date and time in the
    /// device's local zone and culture, and ToLocalTime treats an Unspecified Kind as UTC.
    /// </summary>
    public string InstallationDateString => InstallationDate == null ? string.Empty : InstallationDate.Value.ToLocalTime().ToShortDateString() + " " + InstallationDate.Value.ToLocalTime().ToShortTimeString();

    private DateTime? _lastTelemDate;
    public DateTime? LastTelemDate
    {
        get => _lastTelemDate;
        set
        {
            if (_lastTelemDate == value)
                return;

            _lastTelemDate = value;
            OnPropertyChanged(nameof(LastTelemDateString));
            OnPropertyChanged(nameof(LastTelemDate));
        }
    }


    /// <summary>
    /// Formats the same way as InstallationDateString and is re-notified by the LastTelemDate
    /// setter.
    /// </summary>
    public string LastTelemDateString => LastTelemDate == null ? string.Empty : LastTelemDate.Value.ToLocalTime().ToShortDateString() + " " + LastTelemDate.Value.ToLocalTime().ToShortTimeString();

    private string? _addressLine1;
    public string? AddressLine1
    {
        get => _addressLine1;
        set
        {
            if (string.Equals(_addressLine1, value, StringComparison.Ordinal))
                return;

            _addressLine1 = value;
            OnPropertyChanged(nameof(AddressLine1));
        }
    }

    private string? _addressLine2;
    public string? AddressLine2
    {
        get => _addressLine2;
        set
        {
            if (string.Equals(_addressLine2, value, StringComparison.Ordinal))
                return;

            _addressLine2 = value;
            OnPropertyChanged(nameof(AddressLine2));
        }
    }

    private string? _postcode;
    /// <summary>
    /// Same Required behaviour as FriendlyName, using the PostalCodeIsRequired message.
    /// </summary>
    [Required(ErrorMessageResourceType = typeof(LanguageResources), ErrorMessageResourceName = "PostalCodeIsRequired")]
    public string? Postcode
    {
        get => _postcode;
        set
        {
            if (string.Equals(_postcode, value, StringComparison.Ordinal))
                return;

            _postcode = value;
            OnPropertyChanged(nameof(Postcode));
        }
    }

    private string? _country;
    /// <summary>
    /// Same Required behaviour, using the CountryIsRequired message.
    /// </summary>
    [Required(ErrorMessageResourceType = typeof(LanguageResources), ErrorMessageResourceName = "CountryIsRequired")]
    public string? Country
    {
        get => _country;
        set
        {
            if (string.Equals(_country, value, StringComparison.Ordinal))
                return;

            _country = value;
            OnPropertyChanged(nameof(Country));
        }
    }

    private string? _county;
    public string? County
    {
        get => _county;
        set
        {
            if (string.Equals(_county, value, StringComparison.Ordinal))
                return;

            _county = value;
            OnPropertyChanged(nameof(County));
        }
    }

    /// <summary>
    /// TimeZoneId, Timezone and TimeZoneName are set independently, and nothing here keeps them
    /// consistent.
    /// </summary>
    private int? _timeZoneId;
    public int? TimeZoneId
    {
        get => _timeZoneId;
        set
        {
            if (_timeZoneId == value)
                return;

            _timeZoneId = value;
            OnPropertyChanged(nameof(TimeZoneId));
        }
    }

    private string? _timezone;
    public string? Timezone
    {
        get => _timezone;
        set
        {
            if (string.Equals(_timezone, value, StringComparison.Ordinal))
                return;

            _timezone = value;
            OnPropertyChanged(nameof(Timezone));
        }
    }

    private string? _timeZoneName;
    public string? TimeZoneName
    {
        get => _timeZoneName;
        set
        {
            if (string.Equals(_timeZoneName, value, StringComparison.Ordinal))
                return;

            _timeZoneName = value;
            OnPropertyChanged(nameof(TimeZoneName));
        }
    }

    private double? _latitude;
    public double? Latitude
    {
        get => _latitude;
        set
        {
            // Nullable.Equals treats two nulls as equal, and also two NaN values, so repeated NaN
            // raises no notification.
            if (Nullable.Equals(_latitude, value))
                return;

            _latitude = value;
            OnPropertyChanged(nameof(Latitude));
        }
    }

    private double? _longitude;
    public double? Longitude
    {
        get => _longitude;
        set
        {
            if (Nullable.Equals(_longitude, value))
                return;

            _longitude = value;
            OnPropertyChanged(nameof(Longitude));
        }
    }

    private string? _roleName;
    public string? RoleName
    {
        get => _roleName;
        set
        {
            if (string.Equals(_roleName, value, StringComparison.Ordinal))
                return;

            _roleName = value;
            // IsPrimaryEmailDisplayed reads RoleName, so it is notified as well.
            OnPropertyChanged(nameof(IsPrimaryEmailDisplayed));
            OnPropertyChanged(nameof(RoleName));
        }
    }

    private bool? _isDefault;
    public bool? IsDefault
    {
        get => _isDefault;
        set
        {
            // Null, false and true are three distinct values, so switching from null to false
            // still notifies.
            if (_isDefault == value)
                return;

            _isDefault = value;
            OnPropertyChanged(nameof(IsDefault));
        }
    }

    private string? _primaryUserEmail;
    public string? PrimaryUserEmail
    {
        get => _primaryUserEmail;
        set
        {
            if (string.Equals(_primaryUserEmail, value, StringComparison.Ordinal))
                return;

            _primaryUserEmail = value;
            // Notified as well because IsPrimaryEmailDisplayed reads the email.
            OnPropertyChanged(nameof(IsPrimaryEmailDisplayed));
            OnPropertyChanged(nameof(PrimaryUserEmail));
        }
    }

    private bool _userHasAccessThroughServiceMode;
    public bool UserHasAccessThroughServiceMode
    {
        get => _userHasAccessThroughServiceMode;
        set
        {
            if (_userHasAccessThroughServiceMode == value)
                return;

            _userHasAccessThroughServiceMode = value;
            OnPropertyChanged(nameof(UserHasAccessThroughServiceMode));
        }
    }

    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected == value)
                return;

            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }
    /// <summary>
    /// True only for the exact, case-sensitive role "Secondary" together with a non-empty email.
    /// The role "secondary", or "Secondary" with an empty string, gives false.
    /// </summary>
    public bool IsPrimaryEmailDisplayed => RoleName == "Secondary" && !string.IsNullOrEmpty(PrimaryUserEmail);

    private string? _serviceModeCode;

    public string? ServiceModeCode
    {
        get => _serviceModeCode;
        set
        {
            if (string.Equals(_serviceModeCode, value, StringComparison.Ordinal))
                return;

            _serviceModeCode = value;
            OnPropertyChanged(nameof(ServiceModeCode));
        }
    }
}
