/*
 * Holds the user's input for adding an appliance as a bindable model. Each setter ignores a value
 * equal to the stored one and otherwise stores it and raises a change notification through
 * OnPropertyChanged from ValidatableBase. ApplianceFriendlyName is the only property given a
 * validation attribute here (Required). Icon is not stored but derived from ApplianceType, so the
 * ApplianceType setter also announces Icon to let bindings re-read it.
 */
using System.ComponentModel.DataAnnotations;
using FenvoVex.Common.Validation;

namespace FenvoVex.Model;

public class AddApplianceRequest : ValidatableBase
{
    private string applianceId;
    private string securityCode;
    private string hubId;
    private string zoneId;
    private string applianceFriendlyName;
    private string applianceType;
    private string applianceModel;
    private bool createAutoZone;
    private string autoZoneName;
    private int retryCount;
    public string ApplianceId
    {
        get
        {
            return applianceId;
        }
        set
        {
            // Strings are compared ordinally, so a change of case alone, such as "abc" to "ABC",
            // counts as a change and raises a notification.
            if (string.Equals(applianceId, value, System.StringComparison.Ordinal)) return;
            applianceId = value;
            OnPropertyChanged(nameof(ApplianceId));
        }
    }
    public string SecurityCode
    {
        get
        {
            return securityCode;
        }
        set
        {
            if (string.Equals(securityCode, value, System.StringComparison.Ordinal)) return;
            securityCode = value;
            OnPropertyChanged(nameof(SecurityCode));
        }
    }
    public string HubId
    {
        get
        {
            return hubId;
        }
        set
        {
            if (string.Equals(hubId, value, System.StringComparison.Ordinal)) return;
            hubId = value;
            OnPropertyChanged(nameof(HubId));
        }
    }
    public string ZoneId
    {
        get
        {
            return zoneId;
        }
        set
        {
            if (string.Equals(zoneId, value, System.StringComparison.Ordinal)) return;
            zoneId = value;
            OnPropertyChanged(nameof(ZoneId));
        }
    }
    [Required]
    public string ApplianceFriendlyName
    {
        get
        {
            return applianceFriendlyName;
        }
        set
        {
            if (string.Equals(applianceFriendlyName, value, System.StringComparison.Ordinal)) return;
            applianceFriendlyName = value;
            OnPropertyChanged(nameof(ApplianceFriendlyName));
        }
    }
    public string ApplianceType
    {
        get
        {
            return applianceType;
        }
        set
        {
            if (string.Equals(applianceType, value, System.StringComparison.Ordinal)) return;
            applianceType = value;
            // Icon has no backing field or setter, so this notification is the only signal that it
            // changed along with the type.
            OnPropertyChanged(nameof(Icon));
            OnPropertyChanged(nameof(ApplianceType));
        }
    }
    public string ApplianceModel
    {
        get
        {
            return applianceModel;
        }
        set
        {
            if (string.Equals(applianceModel, value, System.StringComparison.Ordinal)) return;
            applianceModel = value;
            OnPropertyChanged(nameof(ApplianceModel));
        }
    }
    public bool CreateAutoZone
    {
        get
        {
            return createAutoZone;
        }
        set
        {
            // Setting the same flag again is a no-op and raises no notification.
            if (createAutoZone == value) return;
            createAutoZone = value;
            OnPropertyChanged(nameof(CreateAutoZone));
        }
    }
    public string AutoZoneName
    {
        get
        {
            return autoZoneName;
        }
        set
        {
            if (string.Equals(autoZoneName, value, System.StringComparison.Ordinal)) return;
            autoZoneName = value;
            OnPropertyChanged(nameof(AutoZoneName));
        }
    }
    /// <summary>
    /// Picks an icon name from exact, case-sensitive matches on ApplianceType. "Quantum" or
    /// "Storage Heater" gives ic_storage, and "WaterHeater" or "ASHW Cylinder" gives ic_cylinder.
    /// Any other value, including null or "Water Heater" with a space, gives ic_panel.
    /// </summary>
    public string Icon
    {
        get
        {
            var icon = ApplianceType == "Quantum" ||
                ApplianceType == "Storage Heater"
                ? "ic_storage"
                : "ic_panel";

            // The cylinder test is applied last and replaces the storage/panel choice. The two
            // sets of names do not overlap, so only one of them can match.
            return ApplianceType == "WaterHeater" ||
                ApplianceType == "ASHW Cylinder" ? "ic_cylinder" : icon;
        }
    }
    
    /// <summary>
    /// Only stored and announced here; nothing in this class changes it.
    /// </summary>
    public int RetryCount
    {
        get
        {
            return retryCount;
        }
        set
        {
            if (retryCount == value) return;
            retryCount = value;
            OnPropertyChanged(nameof(RetryCount));
        }
    }
}
