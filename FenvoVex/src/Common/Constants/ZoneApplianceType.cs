/*
 * Mix of appliance kinds in a zone, numbered 0 to 3 by order.
 */
namespace FenvoVex.Common.Constants
{
    public enum ZoneApplianceType
    {
        None,
        QradOnly,
        QuantumOnly,
        Mixed
    }
}
