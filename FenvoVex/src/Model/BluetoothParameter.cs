/*
 * Abstract base for one Bluetooth value that is read or written as bytes, where each subclass
 * turns its own state into bytes and back. The attributes below let JsonSubtypes pick the subclass
 * from an identifier string, falling back to UnknownExpression for any unlisted one. Value is the
 * bridge between the two: reading it builds bytes from the subclass state, and writing it parses
 * bytes into that state and raises a change notice. The 16-bit id, service id, size and access
 * flags are fixed at construction and kept out of JSON.
 */
using FenvoVex.Common.Validation;
using FenvoVex.Common.Constants;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using JsonSubTypes;
using Plugin.BLE.Abstractions.Contracts;

namespace FenvoVex.Model;

[JsonSubtypes.KnownSubType(typeof(BluetoothParameters.SSIDParameter), "00005001-0000-1000-8000-00805F9B34FB")]
[JsonSubtypes.KnownSubType(typeof(BluetoothParameters.PasswordParameter), "00005002-0000-1000-8000-00805F9B34FB")]
[JsonSubtypes.KnownSubType(typeof(BluetoothParameters.StaticIpParameter), "00005003-0000-1000-8000-00805F9B34FB")]
[JsonSubtypes.KnownSubType(typeof(BluetoothParameters.StaticNetmaskParameter), "00005004-0000-1000-8000-00805F9B34FB")]
[JsonSubtypes.KnownSubType(typeof(BluetoothParameters.StaticGatewayParameter), "00005005-0000-1000-8000-00805F9B34FB")]
[JsonSubtypes.KnownSubType(typeof(BluetoothParameters.DNS1Parameter), "00005006-0000-1000-8000-00805F9B34FB")]
[JsonSubtypes.KnownSubType(typeof(BluetoothParameters.DNS2Parameter), "00005007-0000-1000-8000-00805F9B34FB")]
[JsonSubtypes.KnownSubType(typeof(BluetoothParameters.ConnectionStatusParameter), "00005012-0000-1000-8000-00805F9B34FB")]
[JsonSubtypes.KnownSubType(typeof(BluetoothParameters.ConnectionStatusStringParameter), "00005013-0000-1000-8000-00805F9B34FB")]
[JsonSubtypes.KnownSubType(typeof(BluetoothParameters.ConnectionTypeParameter), "00005014-0000-1000-8000-00805F9B34FB")]
[JsonSubtypes.KnownSubType(typeof(BluetoothParameters.DHCPStaticIpParameter), "00005015-0000-1000-8000-00805F9B34FB")]
[JsonSubtypes.FallBackSubType(typeof(BluetoothParameters.UnknownExpression))]
public abstract class BluetoothParameter : ValidatableBase
{
    #region Constructor

    /// <summary>
    /// The optional flags default to true, so a parameter is readable, writeable and included in
    /// periodic reads unless a subclass passes false.
    /// </summary>
    public BluetoothParameter(string bluetoothParamId, 
        string parameterId16Bit, 
        string serviceId, 
        short parameterSize, 
        bool isReadable = true, 
        bool isWriteable = true, 
        bool includeInPeriodicRead = true)
    {
        BluetoothParamId = bluetoothParamId;
        ParameterId16Bit = parameterId16Bit;
        ServiceId = serviceId;
        IsReadable = isReadable;
        IsWriteable = isWriteable;
        ParameterSize = parameterSize;
        IncludeInPeriodicRead = includeInPeriodicRead;
    }

    #endregion
    #region Public Properties

    public string BluetoothParamId { get; }

    private byte[] _value;
    /// <summary>
    /// Each read calls GetBytesFromObject and overwrites the cached array, so the getter reflects
    /// the current subclass state rather than the last bytes written; of the members declared in
    /// this class, only Value and BluetoothParamId lack JsonIgnore.
    /// </summary>
    public byte[] Value {
        get
        {
            _value = GetBytesFromObject();
            return _value;
        }
        set
        {
            // object.Equals on arrays compares references, so a new array with the same contents
            // still counts as a change and is parsed again.
            if (object.Equals(_value, value))
                return;
            _value = value;
            // The subclass parses the bytes before the notice goes out, so a handler that reads
            // Value during the notice rebuilds it from the new state.
            SetObjectFromBytes(_value);
            OnPropertyChanged(nameof(Value));
        } 
    }

    [JsonIgnore]
    protected CancellationTokenSource cancellationTokenSource;

    [JsonIgnore]
    public string ParameterId16Bit { get; }
    [JsonIgnore]
    public string ServiceId { get; }
    [JsonIgnore]
    public bool IsReadable { get; }
    [JsonIgnore]
    public bool IsWriteable { get; }

    [JsonIgnore]
    public short ParameterSize { get; }

    [JsonIgnore]
    public bool IncludeInPeriodicRead { get; }

    private ICharacteristic _DiscoveredCharacteristic;
    [JsonIgnore]
    public ICharacteristic DiscoveredCharacteristic
    {
        get => _DiscoveredCharacteristic;
        set
        {
            if (object.Equals(_DiscoveredCharacteristic, value))
                return;
            _DiscoveredCharacteristic = value;
            OnPropertyChanged(nameof(DiscoveredCharacteristic));
        }
    }
    /// <summary>
    /// The signature allows null, and the Value getter passes that result through unchanged.
    /// </summary>
    public abstract byte[]? GetBytesFromObject();

    public abstract void SetObjectFromBytes(byte[]? data);

    # endregion
}
