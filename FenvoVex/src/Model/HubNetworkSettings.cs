using System.ComponentModel.DataAnnotations;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Validation;

namespace FenvoVex.Model;

/// <summary>
/// Network settings written to (and read from) a hub over Bluetooth. The static address fields
/// are optional; when given, each must be a dotted IPv4 address.
/// </summary>
public class HubNetworkSettings : ValidatableBase
{
    private const string IPv4Pattern = @"^((25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)\.){3}(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)$";

    private ConnectionType _connectionType;
    public ConnectionType ConnectionType
    {
        get => _connectionType;
        set => SetProperty(ref _connectionType, value);
    }

    private string _ssid;
    [Required]
    public string SSID
    {
        get => _ssid;
        set => SetProperty(ref _ssid, value);
    }

    private string _wifiPassword;
    [Required]
    public string WifiPassword
    {
        get => _wifiPassword;
        set => SetProperty(ref _wifiPassword, value);
    }

    private string _staticIP;
    [RegularExpression(IPv4Pattern)]
    public string StaticIP
    {
        get => _staticIP;
        set => SetProperty(ref _staticIP, value);
    }

    private string _staticIPSubnet;
    [RegularExpression(IPv4Pattern)]
    public string StaticIPSubnet
    {
        get => _staticIPSubnet;
        set => SetProperty(ref _staticIPSubnet, value);
    }

    private string _staticIPGateway;
    [RegularExpression(IPv4Pattern)]
    public string StaticIPGateway
    {
        get => _staticIPGateway;
        set => SetProperty(ref _staticIPGateway, value);
    }

    private string _dnsServer1;
    [RegularExpression(IPv4Pattern)]
    public string DnsServer1
    {
        get => _dnsServer1;
        set => SetProperty(ref _dnsServer1, value);
    }

    private string _dnsServer2;
    [RegularExpression(IPv4Pattern)]
    public string DnsServer2
    {
        get => _dnsServer2;
        set => SetProperty(ref _dnsServer2, value);
    }
}
