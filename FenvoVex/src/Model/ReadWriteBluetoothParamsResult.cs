using System.Collections.Generic;
using FenvoVex.Common.Constants;

namespace FenvoVex.Model;

/// <summary>
/// Outcome of reading or writing hub parameters over Bluetooth: the parameters that were read,
/// and the ones that failed, by Bluetooth parameter id.
/// </summary>
public class ReadWriteBluetoothParamsResult
{
    public List<BluetoothParameter> BluetoothParameters { get; set; } = new List<BluetoothParameter>();

    public Dictionary<string, EFailedBLEReadWriteType> FailedParams { get; set; } = new Dictionary<string, EFailedBLEReadWriteType>();
}
