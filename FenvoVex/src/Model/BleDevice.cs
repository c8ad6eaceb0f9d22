/*
 * Pairs an appliance identifier with its Bluetooth device handle, negotiated MTU size and
 * discovered characteristics.
 */
using Plugin.BLE.Abstractions.Contracts;

namespace FenvoVex.Model;

public class BleDevice
{
    public string? ApplianceId { get; set; }
    public IDevice? TargetBleDevice { get; set; }
    public int MtuSize { get; set; }
    public List<ICharacteristic>? Characteristics { get; set; }
}
